// Stand-in for the service client API library (NLClient, the client of one service connection),
// written from its callers in 00*/src. It can only open this machine's service, which here is an
// in-process host (LocalService), not a rebuilt service. The licence stays in force: License is
// never registered and SetRegistrationCodeAsync refuses every code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        private volatile NLServiceState _state = NLServiceState.Created;
        private volatile LocalService _svc;

        public NLClient()
        {
        }

        #region Connection

        public NLServiceState State
        {
            get { return _state; }
        }

        /// <summary>Raised with this client as sender when State changes.</summary>
        public event EventHandler StateChanged;

        public string Address { get; private set; }

        public ushort Port { get; private set; }

        public string UserName { get; private set; }

        /// <summary>True when the client is meant for this machine's service.</summary>
        public bool IsLocalhost
        {
            get { return Address != null && IsThisMachine(Address); }
        }

        public string ServiceVersion
        {
            get { return typeof(NLClient).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Opens the connection to the service of host. Only this machine's service can be
        /// reached (localhost, a loopback address or this machine's name); any other host
        /// throws NLException.
        /// </summary>
        public void Connect(string host, ushort port, string user, string password)
        {
            if (_state == NLServiceState.Opened)
                throw new NLException("The client is already connected");
            if (!IsThisMachine(host))
                throw new NLException(string.Format("Cannot connect to {0}: only the service of this machine can be reached", host));

            Address = string.IsNullOrWhiteSpace(host) ? "localhost" : host;
            Port = port;
            UserName = user;

            var svc = new LocalService(this);
            svc.Start();
            _svc = svc;
            SetState(NLServiceState.Opened);
        }

        public void Close()
        {
            var svc = _svc;
            if (svc == null || _state != NLServiceState.Opened)
                return;
            svc.Stop();
            SetState(NLServiceState.Closed);
        }

        /// <summary>
        /// Restarts the service's communication with the traffic source: the node poll starts
        /// again.
        /// </summary>
        public void RestartCommunication()
        {
            var svc = Svc;
            svc.Stop();
            svc.Start();
        }

        /// <summary>Records that the user has seen the notice about the new settings version.</summary>
        public void ConfirmSettingsVersion()
        {
            Svc.IsSettingsVersionConfirmed = true;
        }

        /// <summary>True once ConfirmSettingsVersion was called.</summary>
        public bool IsSettingsVersionConfirmed
        {
            get { return Svc.IsSettingsVersionConfirmed; }
        }

        public NLLicense License
        {
            get { return Svc.License; }
        }

        /// <summary>Always fails: no code can register this service.</summary>
        public Task SetRegistrationCodeAsync(string code)
        {
            CheckOpened();
            return Task.Run(() =>
            {
                throw new NLException("The registration code was refused");
            });
        }

        private void SetState(NLServiceState state)
        {
            _state = state;
            var handler = StateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>The host, throwing NLException while the client is not connected.</summary>
        private LocalService Svc
        {
            get
            {
                var svc = _svc;
                CheckOpened();
                return svc;
            }
        }

        private void CheckOpened()
        {
            if (_svc == null || _state != NLServiceState.Opened)
                throw new NLException("The client is not connected to the service");
        }

        /// <summary>
        /// localhost, a loopback address or this machine's name (host name or full DNS name);
        /// an empty host means localhost.
        /// </summary>
        internal static bool IsThisMachine(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
                return true;
            host = host.Trim();
            if (host.StartsWith("[") && host.EndsWith("]"))
                host = host.Substring(1, host.Length - 2);
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
                return true;

            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return IPAddress.IsLoopback(address);

            var names = new List<string> { Environment.MachineName, Dns.GetHostName() };
            var props = IPGlobalProperties.GetIPGlobalProperties();
            if (!string.IsNullOrEmpty(props.DomainName))
                names.Add(props.HostName + "." + props.DomainName);
            return names.Any(x => string.Equals(x, host, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Filters and rules

        /// <summary>Copies of the stored filters, the predefined ones (Any and the zones) first.</summary>
        public IEnumerable<Filter> Filters
        {
            get { return Svc.GetFilters(); }
        }

        /// <summary>Stores a copy of the filter and returns it with its Id and InternalId.</summary>
        public Filter AddFilter(Filter filter)
        {
            return Svc.AddFilter(filter);
        }

        /// <summary>Replaces the stored filter with the same Id.</summary>
        public void UpdateFilter(Filter filter)
        {
            Svc.UpdateFilter(filter);
        }

        /// <summary>Removes the stored filter with the same Id, and its rules.</summary>
        public void RemoveFilter(Filter filter)
        {
            Svc.RemoveFilter(filter);
        }

        public event EventHandler<FilterUpdateEventArgs> FilterAdded;

        public event EventHandler<FilterUpdateEventArgs> FilterUpdated;

        public event EventHandler<FilterUpdateEventArgs> FilterRemoved;

        /// <summary>Copies of the rules of the filter with this Id.</summary>
        public IEnumerable<Rule> GetRules(string filterId)
        {
            return Svc.GetRules(filterId);
        }

        /// <summary>Stores a copy of the rule under the filter and returns it with its Id and InternalId.</summary>
        public Rule AddRule(string filterId, Rule rule)
        {
            return Svc.AddRule(filterId, rule);
        }

        /// <summary>Replaces the stored rule with the same InternalId.</summary>
        public RuleUpdateInfo UpdateRule(Rule rule)
        {
            return Svc.UpdateRule(rule);
        }

        public void RemoveRule(Rule rule)
        {
            Svc.RemoveRule(rule);
        }

        public event EventHandler<RuleUpdateEventArgs> RuleAdded;

        public event EventHandler<RuleUpdateEventArgs> RuleUpdated;

        public event EventHandler<RuleUpdateEventArgs> RuleRemoved;

        internal void RaiseFilterChange(ChangeKind kind, FilterUpdateInfo info)
        {
            var handler = kind == ChangeKind.Added ? FilterAdded : kind == ChangeKind.Updated ? FilterUpdated : FilterRemoved;
            if (handler != null)
                handler(this, new FilterUpdateEventArgs(info));
        }

        internal void RaiseRuleChange(ChangeKind kind, RuleUpdateInfo info)
        {
            var handler = kind == ChangeKind.Added ? RuleAdded : kind == ChangeKind.Updated ? RuleUpdated : RuleRemoved;
            if (handler != null)
                handler(this, new RuleUpdateEventArgs(info));
        }

        #endregion

        #region Service options

        public bool IsFwEnabled
        {
            get { return Svc.IsFwEnabled; }
            set { Svc.IsFwEnabled = value; }
        }

        public bool IsLimiterEnabled
        {
            get { return Svc.IsLimiterEnabled; }
            set { Svc.IsLimiterEnabled = value; }
        }

        public bool IsStatsEnabled
        {
            get { return Svc.IsStatsEnabled; }
            set { Svc.IsStatsEnabled = value; }
        }

        public bool IsPriorityEnabled
        {
            get { return Svc.IsPriorityEnabled; }
            set { Svc.IsPriorityEnabled = value; }
        }

        public bool UseVTFileChecks
        {
            get { return Svc.UseVTFileChecks; }
            set { Svc.UseVTFileChecks = value; }
        }

        public string VTAPIKey
        {
            get { return Svc.VTAPIKey; }
            set { Svc.VTAPIKey = value; }
        }

        public bool UseTcpBinding
        {
            get { return Svc.UseTcpBinding; }
            set { Svc.UseTcpBinding = value; }
        }

        public ushort TcpPort
        {
            get { return Svc.TcpPort; }
            set { Svc.TcpPort = value; }
        }

        public bool RunClientOnFwRqeust
        {
            get { return Svc.RunClientOnFwRqeust; }
            set { Svc.RunClientOnFwRqeust = value; }
        }

        public void GetDefaultFwAction(out FwAction fwaIn, out FwAction fwaOut)
        {
            Svc.GetDefaultFwAction(out fwaIn, out fwaOut);
        }

        public void SetDefaultFwAction(FwAction fwaIn, FwAction fwaOut)
        {
            Svc.SetDefaultFwAction(fwaIn, fwaOut);
        }

        /// <summary>A copy of the service's priority settings; setting stores a copy and raises PrioritySettingsChanged.</summary>
        public PrioritySettings PrioritySettings
        {
            get { return Svc.PrioritySettings; }
            set { Svc.SetPrioritySettings(value); }
        }

        public event EventHandler PrioritySettingsChanged;

        internal void RaisePrioritySettingsChanged()
        {
            var handler = PrioritySettingsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Statistics

        public string StatsFolderName
        {
            get { return Svc.StatsFolderName; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new NLException("The statistics folder must be given");
                Svc.SetStatsFolder(value);
            }
        }

        /// <summary>The folder of old-format statistics: there are none here, so null.</summary>
        public string StatsFolderNameNL4
        {
            get
            {
                CheckOpened();
                return null;
            }
        }

        public bool StatsSaveInternet
        {
            get { return Svc.StatsSaveInternet; }
            set { Svc.StatsSaveInternet = value; }
        }

        public bool StatsSaveLocal
        {
            get { return Svc.StatsSaveLocal; }
            set { Svc.StatsSaveLocal = value; }
        }

        public bool StatsSaveLoopback
        {
            get { return Svc.StatsSaveLoopback; }
            set { Svc.StatsSaveLoopback = value; }
        }

        public int StatsUpdateTime
        {
            get { return Svc.StatsUpdateTime; }
            set { Svc.StatsUpdateTime = value; }
        }

        public int StatsDbSizeNotif
        {
            get { return Svc.StatsDbSizeNotif; }
            set { Svc.StatsDbSizeNotif = value; }
        }

        /// <summary>Starts a query; its results arrive on StatsQueryUpdate under query.Name.</summary>
        public void StatsQuery(Stats2Query query)
        {
            Svc.StatsQuery(query);
        }

        public void StatsStopQuery(string queryName)
        {
            Svc.StatsStopQuery(queryName);
        }

        public event EventHandler<StatsQueryUpdateEventArgs> StatsQueryUpdate;

        internal void RaiseStatsQueryUpdate(StatsQueryUpdateEventArgs e)
        {
            var handler = StatsQueryUpdate;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Nodes

        /// <summary>The nodes of the traffic tree, parents before their children.</summary>
        public IEnumerable<NLNode> Nodes
        {
            get { return Svc.GetNodes(); }
        }

        public event EventHandler<NLNodeEventArgs> NodeCreated;

        public event EventHandler<NLNodeEventArgs> NodeRemoved;

        /// <summary>Raised after each poll of the traffic tree.</summary>
        public event EventHandler<NodeLoaderProgressEventArgs> NodeLoaderProgress;

        /// <summary>The recent per-second rates of a node (no data for an unknown node).</summary>
        public ChartData GetChart(ulong nodeId)
        {
            return Svc.GetChart(nodeId);
        }

        internal void RaiseNodeCreated(NLNode node)
        {
            var handler = NodeCreated;
            if (handler != null)
                handler(this, new NLNodeEventArgs(node, NLNodeChangeFlags.None));
        }

        internal void RaiseNodeRemoved(NLNode node)
        {
            var handler = NodeRemoved;
            if (handler != null)
                handler(this, new NLNodeEventArgs(node, NLNodeChangeFlags.IsClosed));
        }

        internal void RaiseNodeLoaderProgress()
        {
            var handler = NodeLoaderProgress;
            if (handler != null)
                handler(this, new NodeLoaderProgressEventArgs());
        }

        #endregion

        #region Connection log

        /// <summary>Sends a connection-log request; the replies arrive on CnnEventLogUpdate.</summary>
        public void GetCnnLog(CnnLogEventFilter filter)
        {
            Svc.GetCnnLog(filter);
        }

        public event EventHandler<CnnEventLogUpdateEventArgs> CnnEventLogUpdate;

        internal void RaiseCnnEventLogUpdate(CnnEventLogUpdateEventArgs e)
        {
            var handler = CnnEventLogUpdate;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Quotas

        public Task<List<QuotaState>> GetQuotaStatesAsync()
        {
            var svc = Svc;
            return Task.Run(() => svc.GetQuotaStates());
        }

        public QuotaStateDetails GetQuotaStateDetails(string quotaRuleId, int ix)
        {
            return Svc.GetQuotaStateDetails(quotaRuleId, ix);
        }

        public void ResetQuota(QuotaRule rule, long quotaPtr, bool ignore)
        {
            Svc.ResetQuota(rule, quotaPtr, ignore);
        }

        public void KillCnnsByQuota(string quotaRuleId, long quotaPtr)
        {
            Svc.KillCnnsByQuota(quotaRuleId, quotaPtr);
        }

        #endregion

        #region Apps, users and networks

        /// <summary>Copies of what the service knows about applications.</summary>
        public IEnumerable<AppInfo> Apps
        {
            get { return Svc.GetApps(); }
        }

        /// <summary>A copy of the app's info, or null when the app is unknown.</summary>
        public AppInfo GetAppInfo(AppId appId)
        {
            return Svc.GetAppInfo(appId);
        }

        public void UpdateAppInfo(AppId appId, AppInfo info)
        {
            Svc.UpdateAppInfo(appId, info);
        }

        /// <summary>The users of this machine the service can name: the current user.</summary>
        public IEnumerable<UserInfo> GetUserList()
        {
            return Svc.GetUserList();
        }

        public SidName GetSidName(Sid sid)
        {
            return Svc.GetSidName(sid);
        }

        public IEnumerable<NetworkInfo> Networks
        {
            get { return Svc.GetNetworks(); }
        }

        public void RemoveNetwork(string networkId)
        {
            Svc.RemoveNetwork(networkId);
        }

        /// <summary>Raised when a network was removed.</summary>
        public event EventHandler NetworksChanged;

        internal void RaiseNetworksChanged()
        {
            var handler = NetworksChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
