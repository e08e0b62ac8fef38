// Stand-in for the service's statistics database (not rebuilt): its summary and the statistics
// manager's operations, on the connections (sessions), the machine's bytes and the connection log
// the stand-in recorded; its folder is created when it is set. A database of the old format can't
// be read here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace NetLimiter.Service
{
    internal sealed partial class LocalService
    {
        private readonly Dictionary<AppId, ushort> _statsAppIds = new Dictionary<AppId, ushort>();
        private Dictionary<ushort, HashSet<System.Net.IPAddress>> _networkAddresses;

        /// <summary>Sets the statistics folder, creating it when it is not there.</summary>
        internal void SetStatsFolder(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new NLException(string.Format("The statistics folder {0} cannot be created: {1}", folder, ex.Message));
            }
            StatsFolderName = folder;
        }

        /// <summary>
        /// The folder and the size of its files, the applications with recorded connections or
        /// log events, and the (local) times of the first and last record; both are today while
        /// nothing is recorded.
        /// </summary>
        internal Stats2DbInfo GetStatsDbInfo()
        {
            var info = new Stats2DbInfo { Path = StatsFolderName, FileSize = (ulong)FolderSize(StatsFolderName), FirstData = DateTime.Today, LastData = DateTime.Today };
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                var times = _sessions.SelectMany(x => new[] { x.Start, x.End == DateTime.MaxValue ? now : x.End }).Concat(_log.Select(EventTime)).ToList();
                if (times.Count > 0)
                {
                    info.FirstData = times.Min().ToLocalTime();
                    info.LastData = times.Max().ToLocalTime();
                }
                info.Apps = _sessions.Select(x => x.AppId).Concat(_log.Select(x => x.appId)).Where(x => x != null).Distinct()
                    .Select(x => new Stats2DbApp { Id = StatsAppId(x), Path = x.Path, Sid = x.Sid?.ToString() }).ToList();
            }
            return info;
        }

        /// <summary>Forgets the recorded connections and log events of the applications.</summary>
        internal void StatsDeleteApps(IEnumerable<ushort> appIds)
        {
            lock (_lock)
            {
                var apps = StatsApps(appIds);
                _sessions.RemoveAll(x => apps.Contains(x.AppId));
                _log.RemoveAll(x => apps.Contains(x.appId));
            }
        }

        /// <summary>Gives the recorded connections and log events of the applications to the target one.</summary>
        internal void StatsMergeApps(IEnumerable<ushort> appIds, ushort targetAppId)
        {
            lock (_lock)
            {
                var target = StatsApps(new[] { targetAppId }).Single();
                var apps = StatsApps(appIds);
                foreach (var session in _sessions.Where(x => apps.Contains(x.AppId)))
                    session.AppId = target;
                foreach (var evt in _log.Where(x => apps.Contains(x.appId)))
                    evt.appId = target;
            }
        }

        internal void StatsDeleteAll()
        {
            lock (_lock)
            {
                _sessions.Clear();
                _log.Clear();
                _byteRecords.Clear();
            }
        }

        /// <summary>
        /// Deletes the transfer data (recorded connections and the machine's bytes per minute)
        /// and the connection data (log events) of a time range: a connection that reaches out of
        /// the range keeps only the parts outside it.
        /// </summary>
        internal void StatsDeleteByTime(DateTime start, DateTime end, bool transferData, bool cnnData)
        {
            start = start.ToUniversalTime();
            end = end.ToUniversalTime();
            if (start > end)
                throw new NLException("The start of the time range is after its end");
            lock (_lock)
            {
                if (cnnData)
                    _log.RemoveAll(x => EventTime(x) >= start && EventTime(x) <= end);
                if (!transferData)
                    return;
                _byteRecords.RemoveAll(x => x.Time >= start && x.Time <= end);
                foreach (var session in _sessions.Where(x => x.Start < start && x.End > end).ToList())
                {
                    var head = session.Copy();
                    head.End = start.AddTicks(-1);
                    _sessions.Insert(_sessions.IndexOf(session), head);
                    session.Start = end.AddTicks(1);
                }
                _sessions.RemoveAll(x => x.Start >= start && x.End <= end);
                foreach (var session in _sessions)
                {
                    if (session.Start < start && session.End >= start)
                        session.End = start.AddTicks(-1);
                    else if (session.Start <= end && session.End > end)
                        session.Start = end.AddTicks(1);
                }
            }
        }

        /// <summary>Refuses: the stand-in can't read a statistics database file (the old, version 4, format included).</summary>
        internal void StatsImportDb(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new NLException(string.Format("File not found: {0}", path));
            throw new NLException("The statistics database cannot be imported: this service can't read that database format");
        }

        /// <summary>The id of an application in the statistics, given when it is first asked for.</summary>
        private ushort StatsAppId(AppId appId)
        {
            ushort id;
            if (!_statsAppIds.TryGetValue(appId, out id))
                _statsAppIds.Add(appId, id = (ushort)(_statsAppIds.Count + 1));
            return id;
        }

        private HashSet<AppId> StatsApps(IEnumerable<ushort> appIds)
        {
            if (appIds == null)
                throw new ArgumentNullException(nameof(appIds));
            var res = new HashSet<AppId>();
            foreach (var id in appIds)
            {
                var app = _statsAppIds.FirstOrDefault(x => x.Value == id).Key;
                if (app == null)
                    throw new NLException(string.Format("Application {0} not found in the statistics", id));
                res.Add(app);
            }
            return res;
        }

        /// <summary>
        /// True when the address is one of the network's interface's own addresses (read once,
        /// when a filter first asks about a network).
        /// </summary>
        private bool IsOnNetwork(ushort index, CoreLib.Net.IPAddress address)
        {
            if (_networkAddresses == null)
            {
                _networkAddresses = new Dictionary<ushort, HashSet<System.Net.IPAddress>>();
                try
                {
                    var nics = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var network in _networks)
                    {
                        var nic = nics.FirstOrDefault(x => x.Id == network.Id);
                        if (nic != null)
                            _networkAddresses[network.Index] = new HashSet<System.Net.IPAddress>(nic.GetIPProperties().UnicastAddresses.Select(x => x.Address));
                    }
                }
                catch (NetworkInformationException)
                {
                }
            }
            HashSet<System.Net.IPAddress> addresses;
            if (address == null || !_networkAddresses.TryGetValue(index, out addresses))
                return false;
            var addr = address.ToSystemNetAddress();
            return addresses.Contains(addr.IsIPv4MappedToIPv6 ? addr.MapToIPv4() : addr);
        }

        private sealed partial class Session
        {
            /// <summary>What a log event tells of its connection, for the filter matching (a close event doesn't tell the direction).</summary>
            public Session(CnnLogEvent evt)
            {
                Start = evt.startTime;
                End = evt.type == CnnEventType.Closed ? evt.endTime : DateTime.MaxValue;
                Type = evt.type == CnnEventType.Accept ? ConnectionType.Incoming
                    : evt.type == CnnEventType.Listen || evt.rAddr == null ? ConnectionType.Listen : ConnectionType.Outgoing;
                AppId = evt.appId;
                ProcessId = evt.processId;
                NodeId = evt.nodeId;
                LocalAddress = evt.lAddr;
                LocalPort = evt.lPort;
                RemoteAddress = evt.rAddr;
                RemotePort = evt.rPort;
            }

            public Session Copy()
            {
                return (Session)MemberwiseClone();
            }
        }
    }
}
