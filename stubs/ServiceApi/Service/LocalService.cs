// Stand-in for the service client API library: the in-process host behind NLClient (not a
// rebuilt service or driver), written from the callers in 00*/src. It holds what the client sets
// (filters, rules, options, app info, networks, quota states), builds the node tree from this
// machine's TCP table and its processes once a second and answers the connection log and
// statistics from the connections it saw. Only the machine's whole traffic is counted (on the top
// node and the Any filter's quotas): every other byte count stays 0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace NetLimiter.Service
{
    /// <summary>
    /// Keeps every piece of state behind one lock, and each mutating call, like each poll, queues
    /// its client events in a list that runs only after the lock is released, so a handler never
    /// runs under it. Poll diffs the TCP table against the known connections, creating instance and
    /// application nodes on demand. It marks nodes that vanished as closed for one poll before
    /// removing them, and an instance or application goes once nothing below it remains. Byte
    /// totals come from interface counters as whole-machine deltas, feeding the top node, the Any
    /// filter's quotas and the statistics time bars. Filters, rules and log events are cloned on
    /// the way in and out, so callers never hold stored objects.
    /// </summary>
    internal enum ChangeKind
    {
        Added,
        Updated,
        Removed
    }

    internal sealed partial class LocalService
    {
        /// <summary>The path of the application node of the connections whose process or path can't be read.</summary>
        internal const string SystemAppPath = "System";

        internal const string AnyFilterId = "{2bc7c021-b058-45dc-b22f-73d8e10e3fef}";

        private const int PollIntervalMs = 1000;
        private const int ChartLength = 1800;
        private const int MaxLogEvents = 20000;
        private const int MaxSessions = 20000;
        private const int DefaultFilterWeight = 1;

        private readonly object _lock = new object();
        private readonly NLClient _client;
        private Timer _timer;
        private bool _running;
        private DateTime _lastPollTime;

        private ulong _nextNodeId = 1;
        private uint _nextInternalId = 1;
        private long _nextQuotaPtr = 1;

        private readonly TopNode _top;
        private readonly Dictionary<string, ApplicationNode> _appNodes = new Dictionary<string, ApplicationNode>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<uint, InstanceNode> _instNodes = new Dictionary<uint, InstanceNode>();
        private long _nicIn = -1;
        private long _nicOut;
        private readonly Dictionary<string, ConnectionNode> _cnns = new Dictionary<string, ConnectionNode>();
        private readonly List<NLNode> _closedNodes = new List<NLNode>();
        private readonly Dictionary<uint, FilterNode> _filterNodes = new Dictionary<uint, FilterNode>();
        private readonly Dictionary<ulong, RateHistory> _rates = new Dictionary<ulong, RateHistory>();
        private DateTime _chartTime;

        private readonly List<Filter> _filters = new List<Filter>();
        private readonly Dictionary<string, List<Rule>> _rules = new Dictionary<string, List<Rule>>();
        private readonly Dictionary<string, QuotaCounter> _quotas = new Dictionary<string, QuotaCounter>();
        private readonly Dictionary<AppId, AppInfo> _apps = new Dictionary<AppId, AppInfo>();
        private readonly List<NetworkInfo> _networks = new List<NetworkInfo>();
        private readonly Sid _userSid;

        private readonly List<CnnLogEvent> _log = new List<CnnLogEvent>();
        private readonly Dictionary<ConnectionNode, CnnLogEvent> _openEvents = new Dictionary<ConnectionNode, CnnLogEvent>();
        private readonly Dictionary<string, LogSubscriber> _logSubscribers = new Dictionary<string, LogSubscriber>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Dictionary<ConnectionNode, Session> _openSessions = new Dictionary<ConnectionNode, Session>();
        private readonly HashSet<string> _statsQueries = new HashSet<string>();

        private PrioritySettings _prioritySettings = new PrioritySettings();
        private FwAction _defFwaIn = FwAction.Allow;
        private FwAction _defFwaOut = FwAction.Allow;

        // Service options; single reads and writes of these fields are atomic.
        internal volatile bool IsFwEnabled;
        internal volatile bool IsLimiterEnabled = true;
        internal volatile bool IsStatsEnabled = true;
        internal volatile bool IsPriorityEnabled;
        internal volatile bool UseVTFileChecks;
        internal volatile string VTAPIKey;
        internal volatile bool UseTcpBinding;
        internal volatile ushort TcpPort;
        internal volatile bool RunClientOnFwRqeust;
        internal volatile string StatsFolderName;
        internal volatile bool StatsSaveInternet = true;
        internal volatile bool StatsSaveLocal = true;
        internal volatile bool StatsSaveLoopback;
        internal volatile int StatsUpdateTime = 60;
        internal volatile int StatsDbSizeNotif = -1;
        internal volatile bool IsSettingsVersionConfirmed;

        internal LocalService(NLClient client)
        {
            _client = client;
            SetStatsFolder(Path.Combine(DataFolder, "Stats"));

            _top = new TopNode { Id = _nextNodeId++ };
            _rates.Add(_top.Id, new RateHistory(_top));

            _userSid = CurrentUserSid();

            AddPredefined(new Filter(FilterType.Throttle, "Any"), AnyFilterId);
            var internet = new Filter(FilterType.Zone, "Internet");
            internet.Functions.Add(new FFIsInternetTraffic());
            AddPredefined(internet, "{c053e57e-d554-49cb-ac70-e0ce95302faa}");
            var local = new Filter(FilterType.Zone, "Local network");
            local.Functions.Add(new FFIsLocalNetworkTraffic());
            AddPredefined(local, "{cbe59154-31dc-4cfb-a12c-7fffb87ff400}");

            InitNetworks();
        }

        /// <summary>Where the stand-in's folders (statistics, IP location) would be.</summary>
        internal static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ServiceApi"); }
        }

        internal NLLicense License { get; } = new NLLicense();

        #region Polling and nodes

        internal void Start()
        {
            lock (_lock)
            {
                _running = true;
            }
            Poll();
            lock (_lock)
            {
                if (_running && _timer == null)
                    _timer = new Timer(OnTimer, null, PollIntervalMs, Timeout.Infinite);
            }
        }

        internal void Stop()
        {
            lock (_lock)
            {
                _running = false;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                Poll();
            }
            catch (Exception ex)
            {
                var logger = Logging.GetLogger("ServiceApi");
                if (logger != null)
                    logger.Error(ex, "Node poll failed");
            }
            finally
            {
                lock (_lock)
                {
                    if (_running && _timer != null)
                        _timer.Change(PollIntervalMs, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Reads the TCP table and the network counters and brings the node tree, the quotas, the
        /// connection log and the statistics up to date; the events go out after the lock is
        /// released.
        /// </summary>
        private void Poll()
        {
            var found = ReadTcpTable();
            var nic = ReadNicBytes();
            var pending = new List<Action>();
            lock (_lock)
            {
                if (!_running)
                    return;

                var now = DateTime.UtcNow;
                if (now <= _lastPollTime)
                    now = _lastPollTime.AddTicks(1);
                double seconds = (now - _lastPollTime).TotalSeconds;
                _lastPollTime = now;

                // Nodes closed on the last poll were shown closed for one poll; now they go.
                foreach (var node in _closedNodes)
                {
                    _rates.Remove(node.Id);
                    var removed = node;
                    pending.Add(() => _client.RaiseNodeRemoved(removed));
                }
                _closedNodes.Clear();

                // Killed connections stay closed while their endpoints are in the table.
                _killed.IntersectWith(found.Keys);
                foreach (var pair in found)
                {
                    if (_cnns.ContainsKey(pair.Key) || _killed.Contains(pair.Key))
                        continue;
                    var node = pair.Value.Item1;
                    node.Id = _nextNodeId++;
                    node.Parent = GetInstanceNode(pair.Value.Item2, pending);
                    _cnns.Add(pair.Key, node);
                    _rates.Add(node.Id, new RateHistory(node));
                    AskFirewall(node, OnConnectionOpened(node, now), pending);
                    pending.Add(() => _client.RaiseNodeCreated(node));
                }

                foreach (var key in _cnns.Keys.Where(x => !found.ContainsKey(x)).ToList())
                {
                    var node = _cnns[key];
                    _cnns.Remove(key);
                    OnConnectionClosed(node, now);
                    CloseNode(node, pending);
                }

                // An instance goes with its last connection, an application with its last instance.
                var usedInsts = new HashSet<NLNode>(_cnns.Values.Select(x => x.Parent));
                foreach (var inst in _instNodes.Values.Where(x => !usedInsts.Contains(x)).ToList())
                {
                    _instNodes.Remove(inst.ProcessId);
                    CloseNode(inst, pending);
                }
                var usedApps = new HashSet<NLNode>(_instNodes.Values.Select(x => x.Parent));
                foreach (var app in _appNodes.Values.Where(x => !usedApps.Contains(x)).ToList())
                {
                    _appNodes.Remove(app.FilePath);
                    CloseNode(app, pending);
                }

                CountBytes(nic, seconds, pending);

                foreach (var history in _rates.Values)
                {
                    var flags = history.Sample();
                    if (flags != NLNodeChangeFlags.None)
                    {
                        var node = history.Node;
                        pending.Add(() => node.RaiseUpdated(flags));
                    }
                }
                _chartTime = now;

                SendSubscribedLogs(pending);
                CheckNotifications(pending);
                pending.Add(() => _client.RaiseNodeLoaderProgress());
            }
            Run(pending);
        }

        /// <summary>Marks a node closed: it is shown so for one poll, then removed.</summary>
        private void CloseNode(NLNode node, List<Action> pending)
        {
            node.IsClosed = true;
            _closedNodes.Add(node);
            pending.Add(() => node.RaiseUpdated(NLNodeChangeFlags.IsClosed));
        }

        /// <summary>
        /// The instance node of a process, created with its application node (one per executable
        /// path, "System" when the process or its path can't be read) when it is new.
        /// </summary>
        private InstanceNode GetInstanceNode(uint pid, List<Action> pending)
        {
            InstanceNode inst;
            if (_instNodes.TryGetValue(pid, out inst))
                return inst;

            var path = ProcessPath(pid) ?? SystemAppPath;
            ApplicationNode app;
            if (!_appNodes.TryGetValue(path, out app))
            {
                var appId = new AppId(path);
                app = new ApplicationNode { Id = _nextNodeId++, Parent = _top, AppId = appId, FilePath = path };
                _appNodes.Add(path, app);
                _rates.Add(app.Id, new RateHistory(app));
                if (!_apps.ContainsKey(appId))
                    _apps.Add(appId, CreateAppInfo(appId));
                pending.Add(() => _client.RaiseNodeCreated(app));
                if (OperatingSystem.IsWindows())
                    AddStorePackageFilter(appId, pending);
            }

            inst = new InstanceNode { Id = _nextNodeId++, Parent = app, ProcessId = pid };
            _instNodes.Add(pid, inst);
            _rates.Add(inst.Id, new RateHistory(inst));
            pending.Add(() => _client.RaiseNodeCreated(inst));
            return inst;
        }

        /// <summary>An application's info, with the texts of its file's version resource where it has one.</summary>
        private static AppInfo CreateAppInfo(AppId appId)
        {
            var info = new AppInfo(appId);
            try
            {
                var version = FileVersionInfo.GetVersionInfo(appId.Path);
                info.CompanyName = version.CompanyName;
                info.FileDescription = version.FileDescription;
                info.FileVersion = version.FileVersion;
                info.ProductName = version.ProductName;
                info.ProductVersion = version.ProductVersion;
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException)
            {
            }
            return info;
        }

        /// <summary>
        /// This machine's TCP listeners and connections, keyed by their endpoints, with their
        /// process ids.
        /// </summary>
        private static Dictionary<string, Tuple<ConnectionNode, uint>> ReadTcpTable()
        {
            var rows = ReadTcpRows();
            var listenPorts = new HashSet<int>(rows.Where(x => x.State == TcpState.Listen).Select(x => x.Local.Port));
            var res = new Dictionary<string, Tuple<ConnectionNode, uint>>();
            foreach (var row in rows)
            {
                switch (row.State)
                {
                    case TcpState.Unknown:
                    case TcpState.Closed:
                    case TcpState.TimeWait:
                    case TcpState.DeleteTcb:
                        continue;
                }
                bool listen = row.State == TcpState.Listen;
                var node = new ConnectionNode
                {
                    LocalAddress = CoreLib.Net.IPAddress.Create(row.Local.Address),
                    LocalPort = (ushort)row.Local.Port,
                    RemoteAddress = listen ? null : CoreLib.Net.IPAddress.Create(row.Remote.Address),
                    RemotePort = listen ? (ushort)0 : (ushort)row.Remote.Port,
                    Protocol = (int)ProtocolType.Tcp,
                    ConnectionType = listen ? ConnectionType.Listen
                        : listenPorts.Contains(row.Local.Port) ? ConnectionType.Incoming : ConnectionType.Outgoing
                };
                res[listen ? "L " + row.Local : "C " + row.Local + " " + row.Remote] = Tuple.Create(node, row.Pid);
            }
            return res;
        }

        /// <summary>The bytes received and sent by this machine's working non-loopback interfaces.</summary>
        private static Tuple<long, long> ReadNicBytes()
        {
            long rx = 0, tx = 0;
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    var stats = nic.GetIPStatistics();
                    rx += stats.BytesReceived;
                    tx += stats.BytesSent;
                }
            }
            catch (NetworkInformationException)
            {
            }
            return Tuple.Create(rx, tx);
        }

        /// <summary>
        /// Adds what the interfaces moved since the last poll to the top node's totals and rates
        /// and to the enabled quotas of the Any filter, marking a quota overflowed when it is full
        /// (unless its overflow was ignored in the current period).
        /// </summary>
        private void CountBytes(Tuple<long, long> nic, double seconds, List<Action> pending)
        {
            bool first = _nicIn < 0;
            long dIn = Math.Max(0, nic.Item1 - _nicIn), dOut = Math.Max(0, nic.Item2 - _nicOut);
            _nicIn = nic.Item1;
            _nicOut = nic.Item2;
            if (first)
                return;
            RecordBytes(dIn, dOut);

            _top.Transferred.In += (ulong)dIn;
            _top.Transferred.Out += (ulong)dOut;
            _top.TransferRate.In = (ulong)(dIn / seconds);
            _top.TransferRate.Out = (ulong)(dOut / seconds);

            foreach (var rule in _rules[AnyFilterId].OfType<QuotaRule>().Where(x => x.IsEnabled))
            {
                var counter = _quotas[rule.Id];
                counter.Total += DirBytes(rule.Dir, dIn, dOut);
                if (!counter.IsOverflow && counter.Total >= rule.Quota && counter.IgnoredPeriod != QuotaPeriodStart(rule, _lastPollTime))
                    SetOverflow(rule, counter, true, pending);
            }
        }

        /// <summary>The nodes of the tree, parents before their children.</summary>
        internal List<NLNode> GetNodes()
        {
            lock (_lock)
            {
                var res = new List<NLNode> { _top };
                res.AddRange(_filterNodes.Values);
                res.AddRange(_appNodes.Values);
                res.AddRange(_instNodes.Values);
                res.AddRange(_cnns.Values);
                res.AddRange(_closedNodes.OrderBy(x => x is ConnectionNode ? 2 : x is InstanceNode ? 1 : 0));
                return res;
            }
        }

        internal ChartData GetChart(ulong nodeId)
        {
            lock (_lock)
            {
                RateHistory history;
                if (!_rates.TryGetValue(nodeId, out history))
                    return new ChartData(DateTime.UtcNow, null, null);
                return new ChartData(_chartTime, history.GetData(0), history.GetData(1));
            }
        }

        #endregion

        #region Filters and rules

        private FilterNode AddPredefined(Filter flt, string id)
        {
            flt.Id = id;
            flt.InternalId = _nextInternalId++;
            flt.IsPredefined = true;
            flt.EffectiveWeight = DefaultFilterWeight;
            _filters.Add(flt);
            _rules.Add(flt.Id, new List<Rule>());
            return AddFilterNode(flt);
        }

        /// <summary>
        /// Adds a predefined store package filter, named after the package folder, for an
        /// application under a WindowsApps folder that has none yet.
        /// </summary>
        private void AddStorePackageFilter(AppId appId, List<Action> pending)
        {
            var parts = appId.Path.Split('\\');
            int ix = Array.FindIndex(parts, x => x.Equals("WindowsApps", StringComparison.OrdinalIgnoreCase));
            if (ix < 0 || ix + 2 >= parts.Length || _filters.OfType<StorePackageFilter>().Any(x => x.Functions.OfType<FFAppIdEqual>().Any(f => f.Values.Contains(appId))))
                return;
            var flt = new StorePackageFilter(parts[ix + 1]);
            flt.Functions.Add(new FFAppIdEqual(appId));
            var node = AddPredefined(flt, Guid.NewGuid().ToString("B"));
            var info = new FilterUpdateInfo(flt.Clone());
            pending.Add(() => _client.RaiseFilterChange(ChangeKind.Added, info));
            pending.Add(() => _client.RaiseNodeCreated(node));
        }

        private FilterNode AddFilterNode(Filter flt)
        {
            var node = new FilterNode { Id = _nextNodeId++, Parent = _top, FilterId = flt.InternalId };
            _filterNodes.Add(flt.InternalId, node);
            _rates.Add(node.Id, new RateHistory(node));
            return node;
        }

        internal List<Filter> GetFilters()
        {
            lock (_lock)
            {
                return _filters.Select(x => x.Clone()).ToList();
            }
        }

        internal Filter AddFilter(Filter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            var pending = new List<Action>();
            Filter res;
            lock (_lock)
            {
                CheckBaseFilters(filter);
                var flt = filter.Clone();
                flt.Id = Guid.NewGuid().ToString("B");
                flt.InternalId = _nextInternalId++;
                flt.IsPredefined = false;
                flt.EffectiveWeight = flt.Weight != 0 ? flt.Weight : DefaultFilterWeight;
                _filters.Add(flt);
                _rules.Add(flt.Id, new List<Rule>());
                var node = AddFilterNode(flt);

                res = flt.Clone();
                var info = new FilterUpdateInfo(flt.Clone());
                pending.Add(() => _client.RaiseFilterChange(ChangeKind.Added, info));
                pending.Add(() => _client.RaiseNodeCreated(node));
            }
            Run(pending);
            return res;
        }

        internal void UpdateFilter(Filter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            var pending = new List<Action>();
            lock (_lock)
            {
                int ix = FindFilter(filter);
                var stored = _filters[ix];
                if (stored.IsPredefined)
                    throw new NLException("A predefined filter cannot be changed");
                CheckBaseFilters(filter);
                if (filter.BaseFilters != null && filter.BaseFilters.Contains(stored.Id))
                    throw new NLException("A filter cannot be its own base filter");

                var flt = filter.Clone();
                flt.Id = stored.Id;
                flt.InternalId = stored.InternalId;
                flt.IsPredefined = false;
                flt.EffectiveWeight = flt.Weight != 0 ? flt.Weight : DefaultFilterWeight;
                _filters[ix] = flt;

                var info = new FilterUpdateInfo(flt.Clone());
                pending.Add(() => _client.RaiseFilterChange(ChangeKind.Updated, info));
            }
            Run(pending);
        }

        internal void RemoveFilter(Filter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            var pending = new List<Action>();
            lock (_lock)
            {
                int ix = FindFilter(filter);
                var stored = _filters[ix];
                if (stored.IsPredefined)
                    throw new NLException("A predefined filter cannot be removed");
                var user = _filters.FirstOrDefault(x => x.BaseFilters != null && x.BaseFilters.Contains(stored.Id));
                if (user != null)
                    throw new NLException(string.Format("The filter is used by the filter \"{0}\"", user.Name));

                foreach (var rule in _rules[stored.Id])
                {
                    _quotas.Remove(rule.Id);
                    var ruleInfo = new RuleUpdateInfo(stored.Id, rule.Clone());
                    pending.Add(() => _client.RaiseRuleChange(ChangeKind.Removed, ruleInfo));
                }
                _rules.Remove(stored.Id);
                _filters.RemoveAt(ix);

                FilterNode node;
                if (_filterNodes.TryGetValue(stored.InternalId, out node))
                {
                    _filterNodes.Remove(stored.InternalId);
                    CloseNode(node, pending);
                }

                var info = new FilterUpdateInfo(stored.Clone());
                pending.Add(() => _client.RaiseFilterChange(ChangeKind.Removed, info));
            }
            Run(pending);
        }

        /// <summary>The index of the stored filter with the filter's Id (or InternalId).</summary>
        private int FindFilter(Filter filter)
        {
            int ix = -1;
            if (!string.IsNullOrEmpty(filter.Id))
                ix = _filters.FindIndex(x => x.Id == filter.Id);
            if (ix < 0 && filter.InternalId != 0)
                ix = _filters.FindIndex(x => x.InternalId == filter.InternalId);
            if (ix < 0)
                throw new NLException(string.Format("Filter \"{0}\" not found", filter.Name));
            return ix;
        }

        private void CheckBaseFilters(Filter filter)
        {
            if (filter.BaseFilters == null)
                return;
            foreach (var id in filter.BaseFilters)
            {
                if (!_filters.Any(x => x.Id == id))
                    throw new NLException(string.Format("Base filter {0} not found", id));
            }
        }

        internal List<Rule> GetRules(string filterId)
        {
            lock (_lock)
            {
                List<Rule> rules;
                if (filterId == null || !_rules.TryGetValue(filterId, out rules))
                    throw new NLException(string.Format("Filter {0} not found", filterId));
                return rules.Select(x => x.Clone()).ToList();
            }
        }

        internal Rule AddRule(string filterId, Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            var pending = new List<Action>();
            Rule res;
            lock (_lock)
            {
                List<Rule> rules;
                if (filterId == null || !_rules.TryGetValue(filterId, out rules))
                    throw new NLException(string.Format("Filter {0} not found", filterId));

                var stored = rule.Clone();
                stored.Id = Guid.NewGuid().ToString("B");
                stored.InternalId = _nextInternalId++;
                stored.CreatedTime = stored.UpdatedTime = DateTime.UtcNow;
                stored.IsActive = stored.IsEnabled;
                var quota = stored as QuotaRule;
                if (quota != null)
                {
                    quota.IsOverflow = false;
                    _quotas.Add(stored.Id, new QuotaCounter { Ptr = _nextQuotaPtr++ });
                }
                rules.Add(stored);

                res = stored.Clone();
                var info = new RuleUpdateInfo(filterId, stored.Clone());
                pending.Add(() => _client.RaiseRuleChange(ChangeKind.Added, info));
            }
            Run(pending);
            return res;
        }

        internal RuleUpdateInfo UpdateRule(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            var pending = new List<Action>();
            RuleUpdateInfo res;
            lock (_lock)
            {
                string filterId;
                int ix;
                var rules = FindRule(rule, out filterId, out ix);
                var old = rules[ix];

                var stored = rule.Clone();
                stored.Id = old.Id;
                stored.InternalId = old.InternalId;
                stored.CreatedTime = old.CreatedTime;
                stored.UpdatedTime = DateTime.UtcNow;
                stored.IsActive = stored.IsEnabled;
                var quota = stored as QuotaRule;
                if (quota != null)
                {
                    QuotaCounter counter;
                    if (!_quotas.TryGetValue(stored.Id, out counter))
                        _quotas.Add(stored.Id, counter = new QuotaCounter { Ptr = _nextQuotaPtr++ });
                    quota.IsOverflow = counter.IsOverflow;
                }
                rules[ix] = stored;

                res = new RuleUpdateInfo(filterId, stored.Clone());
                var info = new RuleUpdateInfo(filterId, stored.Clone());
                pending.Add(() => _client.RaiseRuleChange(ChangeKind.Updated, info));
            }
            Run(pending);
            return res;
        }

        internal void RemoveRule(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            var pending = new List<Action>();
            lock (_lock)
            {
                string filterId;
                int ix;
                var rules = FindRule(rule, out filterId, out ix);
                var stored = rules[ix];
                rules.RemoveAt(ix);
                _quotas.Remove(stored.Id);

                var info = new RuleUpdateInfo(filterId, stored.Clone());
                pending.Add(() => _client.RaiseRuleChange(ChangeKind.Removed, info));
            }
            Run(pending);
        }

        /// <summary>The rule list and index of the stored rule with the rule's InternalId (or Id).</summary>
        private List<Rule> FindRule(Rule rule, out string filterId, out int ix)
        {
            foreach (var pair in _rules)
            {
                ix = pair.Value.FindIndex(x => (rule.InternalId != 0 && x.InternalId == rule.InternalId)
                    || (rule.InternalId == 0 && !string.IsNullOrEmpty(rule.Id) && x.Id == rule.Id));
                if (ix >= 0)
                {
                    filterId = pair.Key;
                    return pair.Value;
                }
            }
            throw new NLException("Rule not found");
        }

        /// <summary>The id of the filter that holds the stored rule.</summary>
        private string FilterIdOf(Rule stored)
        {
            return _rules.First(x => x.Value.Contains(stored)).Key;
        }

        private QuotaRule FindQuotaRule(string ruleId)
        {
            return _rules.Values.SelectMany(x => x).OfType<QuotaRule>().FirstOrDefault(x => x.Id == ruleId);
        }

        #endregion

        #region Options

        internal PrioritySettings PrioritySettings
        {
            get
            {
                lock (_lock)
                {
                    return _prioritySettings.Copy();
                }
            }
        }

        internal void SetPrioritySettings(PrioritySettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            lock (_lock)
            {
                _prioritySettings = settings.Copy();
            }
            _client.RaisePrioritySettingsChanged();
        }

        internal void GetDefaultFwAction(out FwAction fwaIn, out FwAction fwaOut)
        {
            lock (_lock)
            {
                fwaIn = _defFwaIn;
                fwaOut = _defFwaOut;
            }
        }

        internal void SetDefaultFwAction(FwAction fwaIn, FwAction fwaOut)
        {
            lock (_lock)
            {
                _defFwaIn = fwaIn;
                _defFwaOut = fwaOut;
            }
        }

        #endregion

        #region Connection log

        /// <summary>Logs the new connection; returns its log event.</summary>
        private CnnLogEvent OnConnectionOpened(ConnectionNode node, DateTime now)
        {
            var evt = new CnnLogEvent
            {
                appId = node.Parent.Parent.AppId,
                type = node.ConnectionType == ConnectionType.Listen ? CnnEventType.Listen
                    : node.ConnectionType == ConnectionType.Incoming ? CnnEventType.Accept : CnnEventType.Cnn,
                fwAction = FwAction.Allow,
                startTime = now,
                endTime = now,
                lAddr = node.LocalAddress,
                lPort = node.LocalPort,
                rAddr = node.RemoteAddress,
                rPort = node.RemotePort,
                processId = node.Parent.ProcessId,
                nodeId = node.Id,
                remLocation = node.RemoteAddress == null || node.RemoteAddress.IsLoopback ? null : _client.FindIpLocation(node.RemoteAddress.ToSystemNetAddress())
            };
            _openEvents.Add(node, evt);
            AddLogEvent(evt);

            if (IsStatsEnabled && IsSavedKind(Classify(node.RemoteAddress ?? node.LocalAddress)))
            {
                var session = new Session(node, now);
                _openSessions.Add(node, session);
                _sessions.Add(session);
                if (_sessions.Count > MaxSessions)
                    _sessions.RemoveRange(0, _sessions.Count / 2);
            }
            return evt;
        }

        private void OnConnectionClosed(ConnectionNode node, DateTime now)
        {
            CnnLogEvent open;
            if (_openEvents.TryGetValue(node, out open))
            {
                _openEvents.Remove(node);
                open.endTime = now;
                var evt = CopyEvent(open);
                evt.type = CnnEventType.Closed;
                AddLogEvent(evt);
            }

            Session session;
            if (_openSessions.TryGetValue(node, out session))
            {
                _openSessions.Remove(node);
                session.End = now;
            }
        }

        private void AddLogEvent(CnnLogEvent evt)
        {
            _log.Add(evt);
            if (_log.Count > MaxLogEvents)
                _log.RemoveRange(0, _log.Count / 2);
        }

        /// <summary>The time an event happened: its end for a close, else its start.</summary>
        private static DateTime EventTime(CnnLogEvent evt)
        {
            return evt.type == CnnEventType.Closed ? evt.endTime : evt.startTime;
        }

        private static CnnLogEvent CopyEvent(CnnLogEvent evt)
        {
            return new CnnLogEvent
            {
                appId = evt.appId,
                type = evt.type,
                fwAction = evt.fwAction,
                startTime = evt.startTime,
                endTime = evt.endTime,
                filterId = evt.filterId,
                filterGuid = evt.filterGuid,
                ruleId = evt.ruleId,
                ruleGuid = evt.ruleGuid,
                lAddr = evt.lAddr,
                lPort = evt.lPort,
                rAddr = evt.rAddr,
                rPort = evt.rPort,
                rAddrName = evt.rAddrName,
                dataIn = evt.dataIn,
                dataOut = evt.dataOut,
                remLocation = evt.remLocation,
                processId = evt.processId,
                nodeId = evt.nodeId
            };
        }

        /// <summary>
        /// Subscribe (the default) sends, from the next poll on, the events after the given time
        /// under the request's name; Unsubscribe stops that; GetLogs answers once, with the events
        /// in the requested intervals that match the request's filter, when it has one.
        /// </summary>
        internal void GetCnnLog(CnnLogEventFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            string name = filter.Name ?? "";
            lock (_lock)
            {
                switch (filter.Action)
                {
                    case CnnLogAction.Unsubscribe:
                        _logSubscribers.Remove(name);
                        return;

                    case CnnLogAction.GetLogs:
                        var intervals = filter.TimeInvervals != null && filter.TimeInvervals.Count > 0
                            ? filter.TimeInvervals.Select(x => Tuple.Create(x.Start.ToUniversalTime(), x.End.ToUniversalTime())).ToList()
                            : new List<Tuple<DateTime, DateTime>> { Tuple.Create(filter.Time.ToUniversalTime(), DateTime.MaxValue) };
                        var events = _log.Where(x => intervals.Any(i => EventTime(x) >= i.Item1 && EventTime(x) <= i.Item2))
                            .Where(x => filter.Filter == null || Matches(filter.Filter, new Session(x), 0))
                            .Select(CopyEvent).ToList();
                        var last = events.Count > 0 ? events.Max(x => EventTime(x)) : filter.Time;
                        var args = new CnnEventLogUpdateEventArgs(name, events, last, true);
                        Task.Run(() => _client.RaiseCnnEventLogUpdate(args));
                        return;

                    default:
                        LogSubscriber sub;
                        var time = filter.Time.ToUniversalTime();
                        if (_logSubscribers.TryGetValue(name, out sub))
                        {
                            if (time > sub.LastTime)
                                sub.LastTime = time;
                        }
                        else
                        {
                            _logSubscribers.Add(name, new LogSubscriber { LastTime = time });
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Queues a reply for each subscriber that has new events, or that has had no reply yet.
        /// </summary>
        private void SendSubscribedLogs(List<Action> pending)
        {
            foreach (var pair in _logSubscribers)
            {
                var sub = pair.Value;
                var events = _log.Where(x => EventTime(x) > sub.LastTime).Select(CopyEvent).ToList();
                if (events.Count == 0 && sub.Answered)
                    continue;
                if (events.Count > 0)
                    sub.LastTime = events.Max(x => EventTime(x));
                sub.Answered = true;
                var args = new CnnEventLogUpdateEventArgs(pair.Key, events, sub.LastTime, false);
                pending.Add(() => _client.RaiseCnnEventLogUpdate(args));
            }
        }

        #endregion

        #region Statistics

        /// <summary>
        /// Answers a query on a pool thread from the connections recorded while statistics were
        /// on: which app, user, ports and remote addresses had traffic in the time range, and the
        /// time bars. Only the machine's whole traffic is measured: the time bars and totals of a
        /// query for all traffic (no filter, or the Any filter, with at most the statistics panel's
        /// network selection added) hold it, every other In and Out is 0. The interface counters
        /// hold the non-loopback traffic and can't tell Internet from local-network traffic: a
        /// selection of any of these gets all of it, loopback alone none.
        /// </summary>
        internal void StatsQuery(Stats2Query query)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (string.IsNullOrEmpty(query.Name) || query.Time == null)
                throw new NLException("A statistics query needs a name and a time range");
            lock (_lock)
            {
                _statsQueries.Add(query.Name);
            }
            Task.Run(() =>
            {
                Stats2Results results;
                lock (_lock)
                {
                    if (!_statsQueries.Remove(query.Name))
                        return;
                    results = ComputeStats(query);
                }
                _client.RaiseStatsQueryUpdate(new StatsQueryUpdateEventArgs(query.Name, new StatsQueryResults(results), true, StatsQueryFinishReason.Done));
            });
        }

        internal void StatsStopQuery(string queryName)
        {
            bool stopped;
            lock (_lock)
            {
                stopped = queryName != null && _statsQueries.Remove(queryName);
            }
            if (stopped)
                _client.RaiseStatsQueryUpdate(new StatsQueryUpdateEventArgs(queryName, null, true, StatsQueryFinishReason.Stopped));
        }

        private Stats2Results ComputeStats(Stats2Query query)
        {
            var res = new Stats2Results();
            var time = query.Time;
            var intervals = time.TimeInvervals != null && time.TimeInvervals.Count > 0
                ? time.TimeInvervals.Select(x => Tuple.Create(x.Start.ToUniversalTime(), x.End.ToUniversalTime())).ToList()
                : new List<Tuple<DateTime, DateTime>> { Tuple.Create(time.Start.ToUniversalTime(), time.End.ToUniversalTime()) };

            var sessions = _sessions
                .Where(s => intervals.Any(i => s.Start <= i.Item2 && s.End >= i.Item1))
                .Where(s => query.Filter == null || Matches(query.Filter, s, 0))
                .ToList();

            if (query.ResultTypes.Contains(StatsQueryResultType.TimePeriodDataList))
            {
                bool machine = query.Filter == null || (query.Filter.Id == null || query.Filter.Id == AnyFilterId)
                    && query.Filter.Functions.All(x => x is FFIsInternetTraffic || x is FFIsLocalNetworkTraffic || x is FFIsLoopbackTraffic && !x.IsMatch);
                var records = machine ? _byteRecords : new List<ByteRecord>();
                var start = time.Start;
                int count = 0;
                while (start < time.End && count++ < 10000)
                {
                    var end = NextStep(start, time.Step, query.FirstDayOfMonth);
                    var period = new Stats2ResultDataTime { Start = start, End = end };
                    var from = start.ToUniversalTime();
                    var to = end.ToUniversalTime();
                    foreach (var record in records.Where(x => x.Time >= from && x.Time < to))
                    {
                        period.In += (ulong)record.In;
                        period.Out += (ulong)record.Out;
                    }
                    res.TotalIn += period.In;
                    res.TotalOut += period.Out;
                    res.TimePeriods.Add(period);
                    start = end;
                }
            }

            if (sessions.Count == 0)
                return res;

            if (query.ResultTypes.Contains(StatsQueryResultType.AppDataList))
            {
                foreach (var path in sessions.Select(x => x.AppId.Path).Distinct(StringComparer.OrdinalIgnoreCase))
                    res.Apps.Add(new Stats2ResultDataApp { InternalId = (ushort)(res.Apps.Count + 1), Path = path });
            }

            if (query.ResultTypes.Contains(StatsQueryResultType.UserDataList) && _userSid != null)
                res.Users.Add(new Stats2ResultDataUser { InternalId = 1, Sid = _userSid.ToString() });

            if (query.ResultTypes.Contains(StatsQueryResultType.PortDataList))
            {
                foreach (var port in sessions.Select(x => x.Type == ConnectionType.Outgoing ? x.RemotePort : x.LocalPort).Distinct().OrderBy(x => x))
                    res.Ports.Add(new Stats2ResultDataPort { Port = port });
            }

            if (query.ResultTypes.Contains(StatsQueryResultType.AppIpPortDataList))
            {
                foreach (var addr in sessions.Where(x => x.RemoteAddress != null).Select(x => x.RemoteAddress).Distinct())
                {
                    var sysAddr = addr.ToSystemNetAddress();
                    var item = new Stats2IpLookUpItem();
                    if (sysAddr.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        item.IpV6 = addr;
                    }
                    else
                    {
                        var b = sysAddr.GetAddressBytes();
                        item.IpV4 = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
                    }
                    res.AppIpPorts.Add(new Stats2ResultDataAppIpPort { IpIx = (uint)res.IpLookUpTable.Count });
                    res.IpLookUpTable.Add(item);
                }
            }
            return res;
        }

        /// <summary>The start of the bar after the one starting at start.</summary>
        private static DateTime NextStep(DateTime start, StatsTimeStep step, ushort firstDayOfMonth)
        {
            switch (step)
            {
                case StatsTimeStep.Step0:
                    return start.AddMinutes(10);
                case StatsTimeStep.Step1:
                    return start.AddMinutes(15);
                case StatsTimeStep.Step2:
                    return start.AddMinutes(20);
                case StatsTimeStep.Step3:
                    return start.AddMinutes(30);
                case StatsTimeStep.Step4:
                    return start.AddHours(1);
                case StatsTimeStep.Step5:
                    return start.AddDays(1);
                case StatsTimeStep.Step6:
                    return start.AddDays(7);
                case StatsTimeStep.Step7:
                    // Months begin on FirstDayOfMonth (clamped to the month's length).
                    var next = new DateTime(start.Year, start.Month, 1, 0, 0, 0, start.Kind).AddMonths(1);
                    int day = Math.Max(1, Math.Min((int)firstDayOfMonth, DateTime.DaysInMonth(next.Year, next.Month)));
                    return next.AddDays(day - 1);
                default:
                    return new DateTime(start.Year, 1, 1, 0, 0, 0, start.Kind).AddYears(1);
            }
        }

        /// <summary>
        /// True when the session (or log event) passes every function of the filter and of its base
        /// filters. Functions about things the stand-in can't see (domains, forwarding) never match.
        /// </summary>
        private bool Matches(Filter filter, Session s, int depth)
        {
            if (filter.Functions != null)
            {
                foreach (var fun in filter.Functions)
                {
                    if (MatchFunction(fun, s) != fun.IsMatch)
                        return false;
                }
            }
            if (filter.BaseFilters != null && depth < 8)
            {
                foreach (var id in filter.BaseFilters)
                {
                    var baseFlt = _filters.FirstOrDefault(x => x.Id == id);
                    if (baseFlt != null && !Matches(baseFlt, s, depth + 1))
                        return false;
                }
            }
            return true;
        }

        private bool MatchFunction(FilterFunction fun, Session s)
        {
            var remote = s.RemoteAddress ?? s.LocalAddress;
            if (fun is FFAppIdEqual)
                return ((FFAppIdEqual)fun).Values.Any(x => s.AppId.Equals(x));
            if (fun is FFPathEqual)
                return ((FFPathEqual)fun).Values.Any(x => x != null && string.Equals(x.Path, s.AppId.Path, StringComparison.OrdinalIgnoreCase));
            if (fun is FFPathContains)
                return ((FFPathContains)fun).Values.Any(x => x != null && x.Path != null && s.AppId.Path.IndexOf(x.Path, StringComparison.OrdinalIgnoreCase) >= 0);
            if (fun is FFTagEqual)
            {
                AppInfo info;
                return _apps.TryGetValue(s.AppId, out info) && info.Tags != null
                    && ((FFTagEqual)fun).Values.Any(x => x != null && info.Tags.Contains(x.Tag));
            }
            if (fun is FFUserEqual)
                return _userSid != null && ((FFUserEqual)fun).Values.Any(x => _userSid.Equals(x));
            if (fun is FFNetworkIxEquals)
                return ((FFNetworkIxEquals)fun).Values.Any(x => IsOnNetwork(x, s.LocalAddress));
            if (fun is FFProtocolEqual)
                return ((FFProtocolEqual)fun).Values.Any(x => x == (ushort)ProtocolType.Tcp);
            if (fun is FFRemoteAddressInRange)
                return s.RemoteAddress != null && ((FFRemoteAddressInRange)fun).Values.Any(x => InRange(x, s.RemoteAddress));
            if (fun is FFLocalAddressInRange)
                return s.LocalAddress != null && ((FFLocalAddressInRange)fun).Values.Any(x => InRange(x, s.LocalAddress));
            if (fun is FFRemotePortInRange)
                return s.RemoteAddress != null && ((FFRemotePortInRange)fun).Values.Any(x => x != null && s.RemotePort >= x.Start && s.RemotePort <= x.End);
            if (fun is FFLocalPortInRange)
                return ((FFLocalPortInRange)fun).Values.Any(x => x != null && s.LocalPort >= x.Start && s.LocalPort <= x.End);
            if (fun is FFProcessIdEqual)
                return ((FFProcessIdEqual)fun).Values.Any(x => x == s.ProcessId);
            if (fun is FFConnectionNodeIdEquals)
                return ((FFConnectionNodeIdEquals)fun).Values.Any(x => x == s.NodeId);
            if (fun is FFIsLoopbackTraffic)
                return Classify(remote) == TrafficKind.Loopback;
            if (fun is FFIsLocalNetworkTraffic)
                return Classify(remote) == TrafficKind.Local;
            if (fun is FFIsInternetTraffic)
                return Classify(remote) == TrafficKind.Internet;
            return false;
        }

        private static bool InRange(IPRangeFilterValue value, CoreLib.Net.IPAddress addr)
        {
            return value != null && addr.CompareTo(value.Range.Start) >= 0 && addr.CompareTo(value.Range.End) <= 0;
        }

        private enum TrafficKind
        {
            Loopback,
            Local,
            Internet
        }

        /// <summary>
        /// Loopback, local network (private, link-local, unique-local, multicast and unspecified
        /// addresses) or internet.
        /// </summary>
        private static TrafficKind Classify(CoreLib.Net.IPAddress address)
        {
            if (address == null || address.IsLoopback)
                return TrafficKind.Loopback;
            var addr = address.ToSystemNetAddress();
            if (addr.IsIPv4MappedToIPv6)
                addr = addr.MapToIPv4();
            var b = addr.GetAddressBytes();
            if (addr.AddressFamily == AddressFamily.InterNetwork)
            {
                bool local = b[0] == 10 || b[0] == 0 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168)
                    || (b[0] == 169 && b[1] == 254) || b[0] >= 224;
                return local ? TrafficKind.Local : TrafficKind.Internet;
            }
            bool local6 = addr.IsIPv6LinkLocal || addr.IsIPv6SiteLocal || addr.IsIPv6Multicast || (b[0] & 0xFE) == 0xFC
                || addr.Equals(System.Net.IPAddress.IPv6Any);
            return local6 ? TrafficKind.Local : TrafficKind.Internet;
        }

        private bool IsSavedKind(TrafficKind kind)
        {
            switch (kind)
            {
                case TrafficKind.Loopback:
                    return StatsSaveLoopback;
                case TrafficKind.Local:
                    return StatsSaveLocal;
                default:
                    return StatsSaveInternet;
            }
        }

        #endregion

        #region Quotas

        internal List<QuotaState> GetQuotaStates()
        {
            lock (_lock)
            {
                return _rules.Values.SelectMany(x => x).OfType<QuotaRule>().Select(x =>
                {
                    var counter = _quotas[x.Id];
                    return new QuotaState { QuotaRuleId = x.Id, Total = counter.Total, IsOverflow = counter.IsOverflow, Count = 1 };
                }).ToList();
            }
        }

        /// <summary>
        /// The counter ix of a quota rule, or null when there is none. A quota keeps one counter
        /// here: only the machine's whole traffic is counted, not each connection, process or app.
        /// </summary>
        internal QuotaStateDetails GetQuotaStateDetails(string quotaRuleId, int ix)
        {
            lock (_lock)
            {
                var rule = FindQuotaRule(quotaRuleId);
                if (rule == null || ix != 0)
                    return null;
                var counter = _quotas[rule.Id];
                var filter = _filters.FirstOrDefault(x => _rules[x.Id].Contains(rule));
                bool perType = filter != null && filter.PerType != FilterPerType.None;
                return new QuotaStateDetails
                {
                    QuotaRuleId = rule.Id,
                    Ix = 0,
                    Total = counter.Total,
                    IsOverflow = counter.IsOverflow,
                    IsOverflowCount = counter.IsOverflow ? 1 : 0,
                    QuotaPtr = perType ? counter.Ptr : 0
                };
            }
        }

        /// <summary>
        /// Clears the overflow of a quota counter; a reset also starts its count again from 0,
        /// while ignore keeps the count and sets no overflow again until the quota is reset or
        /// its period restarts. A quotaPtr of 0 means every counter of the rule.
        /// </summary>
        internal void ResetQuota(QuotaRule rule, long quotaPtr, bool ignore)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));
            var pending = new List<Action>();
            lock (_lock)
            {
                var stored = FindQuotaRule(rule.Id);
                var counter = GetCounter(stored, quotaPtr);
                if (!ignore)
                    counter.Total = 0;
                counter.IgnoredPeriod = ignore ? QuotaPeriodStart(stored, DateTime.UtcNow) : (DateTime?)null;
                SetOverflow(stored, counter, false, pending);
            }
            Run(pending);
        }

        /// <summary>
        /// Sets the overflow of a quota counter and of its rule; a change of the rule's state
        /// raises the rule's update. A new overflow is not yet answered, and with RunActions it
        /// enables the rules of OnOverflowRules, raising their updates as an edit does.
        /// </summary>
        private void SetOverflow(QuotaRule stored, QuotaCounter counter, bool overflow, List<Action> pending)
        {
            counter.IsOverflow = overflow;
            if (stored.IsOverflow == overflow)
                return;
            stored.IsOverflow = overflow;
            if (overflow)
                stored.IsAnswered = false;
            var info = new RuleUpdateInfo(FilterIdOf(stored), stored.Clone());
            pending.Add(() => _client.RaiseRuleChange(ChangeKind.Updated, info));
            if (!overflow || !stored.RunActions)
                return;
            foreach (var rule in _rules.Values.SelectMany(x => x).Where(x => stored.OnOverflowRules.Contains(x.Id)))
            {
                rule.IsEnabled = rule.IsActive = true;
                rule.UpdatedTime = DateTime.UtcNow;
                var ruleInfo = new RuleUpdateInfo(FilterIdOf(rule), rule.Clone());
                pending.Add(() => _client.RaiseRuleChange(ChangeKind.Updated, ruleInfo));
            }
        }

        /// <summary>
        /// Closes the connections a quota counter counts: the live ones its rule's filter matches.
        /// </summary>
        internal void KillCnnsByQuota(string quotaRuleId, long quotaPtr)
        {
            List<ulong> ids;
            lock (_lock)
            {
                var stored = FindQuotaRule(quotaRuleId);
                GetCounter(stored, quotaPtr);
                var filterId = FilterIdOf(stored);
                ids = CnnIds(_filters.First(x => x.Id == filterId));
            }
            KillCnns(ids);
        }

        private QuotaCounter GetCounter(QuotaRule stored, long quotaPtr)
        {
            if (stored == null)
                throw new NLException("Quota rule not found");
            var counter = _quotas[stored.Id];
            if (quotaPtr != 0 && quotaPtr != counter.Ptr)
                throw new NLException("Quota counter not found");
            return counter;
        }

        #endregion

        #region Apps, users and networks

        internal List<AppInfo> GetApps()
        {
            lock (_lock)
            {
                return _apps.Values.Select(CopyAppInfo).ToList();
            }
        }

        internal AppInfo GetAppInfo(AppId appId)
        {
            if (appId == null)
                return null;
            lock (_lock)
            {
                AppInfo info;
                return _apps.TryGetValue(appId, out info) ? CopyAppInfo(info) : null;
            }
        }

        internal void UpdateAppInfo(AppId appId, AppInfo info)
        {
            if (appId == null)
                throw new ArgumentNullException(nameof(appId));
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            var copy = CopyAppInfo(info);
            if (!appId.Equals(copy.AppId))
            {
                var moved = new AppInfo(appId);
                CopyAppFields(copy, moved);
                copy = moved;
            }
            lock (_lock)
            {
                _apps[appId] = copy;
            }
        }

        private static AppInfo CopyAppInfo(AppInfo info)
        {
            AppInfo res;
            if (info is SvcAppInfo)
                res = new SvcAppInfo(info.AppId);
            else if (info is StoreAppInfo)
                res = new StoreAppInfo(info.AppId);
            else
                res = new AppInfo(info.AppId);
            CopyAppFields(info, res);
            return res;
        }

        private static void CopyAppFields(AppInfo from, AppInfo to)
        {
            to.Tags = from.Tags == null ? null : new List<string>(from.Tags);
            to.CompanyName = from.CompanyName;
            to.FileDescription = from.FileDescription;
            to.FileVersion = from.FileVersion;
            to.ProductName = from.ProductName;
            to.ProductVersion = from.ProductVersion;
        }

        internal List<UserInfo> GetUserList()
        {
            var res = new List<UserInfo>();
            if (_userSid != null)
                res.Add(new UserInfo { Sid = _userSid, Name = CurrentUserName() });
            return res;
        }

        /// <summary>The account name of a SID: any account on Windows, this user elsewhere; null if unknown.</summary>
        internal SidName GetSidName(Sid sid)
        {
            if (sid == null)
                return null;
            if (sid.Equals(_userSid))
                return new SidName { Name = CurrentUserName() };
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    var account = new SecurityIdentifier(sid.ToString()).Translate(typeof(NTAccount));
                    return new SidName { Name = account.Value };
                }
                catch (IdentityNotMappedException)
                {
                }
            }
            return null;
        }

        private static string CurrentUserName()
        {
            if (OperatingSystem.IsWindows())
                return Environment.UserDomainName + "\\" + Environment.UserName;
            return Environment.UserName;
        }

        /// <summary>
        /// This user's SID: the Windows account SID, elsewhere the Unix-user SID S-1-22-1-uid.
        /// </summary>
        private static Sid CurrentUserSid()
        {
            if (OperatingSystem.IsWindows())
            {
                using (var identity = WindowsIdentity.GetCurrent())
                    return identity.User == null ? null : Sid.FromString(identity.User.Value);
            }
            try
            {
                foreach (var line in File.ReadLines("/proc/self/status"))
                {
                    if (line.StartsWith("Uid:"))
                    {
                        var parts = line.Substring(4).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        return parts.Length > 0 ? Sid.FromString("S-1-22-1-" + parts[0]) : null;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }

        /// <summary>The networks are this machine's working network interfaces, numbered from 1.</summary>
        private void InitNetworks()
        {
            NetworkInterface[] nics;
            try
            {
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                return;
            }
            foreach (var nic in nics.Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                _networks.Add(new NetworkInfo { Id = nic.Id, Index = (ushort)(_networks.Count + 1), Name = nic.Name });
        }

        internal List<NetworkInfo> GetNetworks()
        {
            lock (_lock)
            {
                return _networks.Select(x => new NetworkInfo { Id = x.Id, Index = x.Index, Name = x.Name }).ToList();
            }
        }

        internal void RemoveNetwork(string networkId)
        {
            lock (_lock)
            {
                if (_networks.RemoveAll(x => x.Id == networkId) == 0)
                    throw new NLException(string.Format("Network {0} not found", networkId));
            }
            _client.RaiseNetworksChanged();
        }

        #endregion

        private static void Run(List<Action> pending)
        {
            foreach (var action in pending)
                action();
        }

        /// <summary>
        /// The per-second rates of a node, kept for its chart (newest first on read).
        /// </summary>
        private sealed class RateHistory
        {
            private readonly uint[][] _data = { new uint[ChartLength], new uint[ChartLength] };
            private int _head;
            private int _count;
            private ulong _lastIn;
            private ulong _lastOut;
            private ulong _lastRateIn;
            private ulong _lastRateOut;

            public RateHistory(NLNode node)
            {
                Node = node;
                _lastIn = node.Transferred.In;
                _lastOut = node.Transferred.Out;
                _lastRateIn = node.TransferRate.In;
                _lastRateOut = node.TransferRate.Out;
            }

            public NLNode Node { get; }

            /// <summary>Stores the node's current rates and returns what changed since the last sample.</summary>
            public NLNodeChangeFlags Sample()
            {
                var flags = NLNodeChangeFlags.None;
                if (Node.Transferred.In != _lastIn)
                    flags |= NLNodeChangeFlags.TotalIn;
                if (Node.Transferred.Out != _lastOut)
                    flags |= NLNodeChangeFlags.TotalOut;
                if (Node.TransferRate.In != _lastRateIn)
                    flags |= NLNodeChangeFlags.RateIn;
                if (Node.TransferRate.Out != _lastRateOut)
                    flags |= NLNodeChangeFlags.RateOut;
                _lastIn = Node.Transferred.In;
                _lastOut = Node.Transferred.Out;
                _lastRateIn = Node.TransferRate.In;
                _lastRateOut = Node.TransferRate.Out;

                _head = (_head + 1) % ChartLength;
                _data[0][_head] = (uint)Math.Min(uint.MaxValue, _lastRateIn);
                _data[1][_head] = (uint)Math.Min(uint.MaxValue, _lastRateOut);
                if (_count < ChartLength)
                    _count++;
                return flags;
            }

            public uint[] GetData(int dir)
            {
                var res = new uint[_count];
                for (int i = 0; i < _count; i++)
                    res[i] = _data[dir][(_head - i + ChartLength) % ChartLength];
                return res;
            }
        }

        private sealed class QuotaCounter
        {
            public long Ptr;
            public long Total;
            public bool IsOverflow;

            /// <summary>The start of the quota's period whose overflow was ignored; null when none was.</summary>
            public DateTime? IgnoredPeriod;
        }

        private sealed class LogSubscriber
        {
            public DateTime LastTime;
            public bool Answered;
        }

        /// <summary>A connection recorded for the statistics; End is MaxValue while it is open.</summary>
        private sealed partial class Session
        {
            public Session(ConnectionNode node, DateTime start)
            {
                Start = start;
                End = DateTime.MaxValue;
                Type = node.ConnectionType;
                AppId = node.Parent.Parent.AppId;
                ProcessId = node.Parent.ProcessId;
                NodeId = node.Id;
                LocalAddress = node.LocalAddress;
                LocalPort = node.LocalPort;
                RemoteAddress = node.RemoteAddress;
                RemotePort = node.RemotePort;
            }

            public DateTime Start;
            public DateTime End;
            public ConnectionType Type;
            public AppId AppId;
            public uint ProcessId;
            public ulong NodeId;
            public CoreLib.Net.IPAddress LocalAddress;
            public ushort LocalPort;
            public CoreLib.Net.IPAddress RemoteAddress;
            public ushort RemotePort;
        }
    }
}

