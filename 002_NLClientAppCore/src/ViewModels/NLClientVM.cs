using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// One connection to a service. It loads the service's filters, rules, applications and
    /// networks into view models when created and keeps them in step with the service's change
    /// events: a filter is updated in place, a changed rule is replaced by a new view model, and
    /// every rule change is reported through MainVM.RuleUpdated.
    /// </summary>
    public class NLClientVM : ViewModel
    {
        NLLicenseVM _license;

        // The UI thread the client was made on and its context (none off an STA thread). A rule
        // change or a filter the service raises on its own thread (a quota overflow, a store
        // package's filter) is posted there.
        readonly Thread _uiThread = Thread.CurrentThread;
        readonly SynchronizationContext _uiContext = Thread.CurrentThread.GetApartmentState() == ApartmentState.STA ? SynchronizationContext.Current : null;

        /// <summary>
        /// The panel registrations are kept for the whole program by MainVM; this is where the
        /// layout and the tabs look them up.
        /// </summary>
        public static MainVM Current => MainVM.Current;

        public static string Description => MainVM.Current.NLAppVerName;

        public NLClientVM(NLClient model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));

            Model.FilterAdded += Model_FilterAdded;
            Model.FilterUpdated += Model_FilterUpdated;
            Model.FilterRemoved += Model_FilterRemoved;
            Model.RuleAdded += Model_RuleAdded;
            Model.RuleUpdated += Model_RuleUpdated;
            Model.RuleRemoved += Model_RuleRemoved;
            Model.NetworksChanged += Model_NetworksChanged;
            Model.NotificationAdded += Model_NotificationAdded;
            Model.NotificationRemoved += Model_NotificationRemoved;

            LoadFilters();
            foreach (var flt in Filters.ToList())
            {
                foreach (var rule in Model.GetRules(flt.Model.Id))
                    AddRule(RuleVM.Create(rule, flt));
            }
            foreach (var app in Model.Apps)
                Apps.Add(AppVM.Create(this, app));
            LoadNetworks();
        }

        public NLClient Model { get; }

        public ObservableCollection<FilterVM> Filters { get; } = new ObservableCollection<FilterVM>();

        public ObservableCollection<RuleVM> Rules { get; } = new ObservableCollection<RuleVM>();

        public ObservableCollection<AppVM> Apps { get; } = new ObservableCollection<AppVM>();

        public ObservableCollection<NetworkVM> Networks { get; } = new ObservableCollection<NetworkVM>();

        /// <summary>
        /// Built on first read, from the licence the service reports.
        /// </summary>
        public NLLicenseVM License => _license ?? (_license = new NLLicenseVM(Model.License));

        public string HostName => Model.Address;

        public bool IsFwEnabled => Model.IsFwEnabled;

        public bool IsLimiterEnabled => Model.IsLimiterEnabled;

        public bool IsWin10OrGreater => OperatingSystem.IsWindowsVersionAtLeast(10);

        /// <summary>
        /// The top node's totals when its counters were last reset.
        /// </summary>
        public double TopNodeTotalInOffset { get; set; }

        public double TopNodeTotalOutOffset { get; set; }

        /// <summary>
        /// The service raised a notification or changed one (Updated); raised on the service's
        /// thread.
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationAdded;

        /// <summary>
        /// A notification was dismissed, cleared or is no longer true; raised on the service's
        /// thread.
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationRemoved;

        /// <summary>
        /// The notifications the service holds now.
        /// </summary>
        public List<NotificationVM> GetNotifications()
        {
            return Model.Notifications.Select(x => new NotificationVM(this, x)).ToList();
        }

        /// <summary>
        /// The filter with this InternalId; one the list lacks is fetched from the service and
        /// added. Null when the service has none.
        /// </summary>
        public FilterVM GetFilter(uint internalId)
        {
            var flt = Filters.FirstOrDefault(x => x.Model.InternalId == internalId);
            if (flt == null)
            {
                var model = Model.Filters.FirstOrDefault(x => x.InternalId == internalId);
                if (model != null)
                    flt = AddFilter(model);
            }
            return flt;
        }

        /// <summary>
        /// The application with this id; one the list lacks is fetched from the service and added.
        /// Null when the service does not know it.
        /// </summary>
        public AppVM GetAppInfo(AppId appId)
        {
            if (appId == null)
                return null;

            var app = Apps.FirstOrDefault(x => appId.Equals(x.AppId));
            if (app == null)
            {
                var info = Model.GetAppInfo(appId);
                if (info != null)
                {
                    app = AppVM.Create(this, info);
                    Apps.Add(app);
                }
            }
            return app;
        }

        /// <summary>
        /// A new filter for the application, not yet added to the service and without a name.
        /// </summary>
        public FilterVM CreateAppFilter(AppId appId)
        {
            var model = new Filter(FilterType.Application);
            model.Functions.Add(new FFAppIdEqual(appId));
            return FilterVM.Create(this, model);
        }

        /// <summary>
        /// The stored filter that matches just this application, or a new one (not yet added to
        /// the service) when there is none.
        /// </summary>
        public FilterVM GetOrCreateAppFilter(AppId appId)
        {
            return Filters.FirstOrDefault(x => x.IsAppFilter(appId)) ?? CreateAppFilter(appId);
        }

        /// <summary>
        /// A new filter for the process, not yet added to the service, named as the Activity tree
        /// names the process ("Process {pid}").
        /// </summary>
        public FilterVM CreatePidFilter(ulong processId)
        {
            var model = new Filter(FilterType.Application, "Process " + processId);
            model.Functions.Add(new FFProcessIdEqual(processId));
            return FilterVM.Create(this, model);
        }

        /// <summary>
        /// A new filter for the connection's node, not yet added to the service, named as the
        /// connection's node.
        /// </summary>
        public FilterVM CreateCnnFilter(NLCnnNodeVM cnn)
        {
            var model = new Filter(FilterType.Application, cnn.Name);
            model.Functions.Add(new FFConnectionNodeIdEquals(cnn.Model.Id));
            return FilterVM.Create(this, model);
        }

        /// <summary>
        /// Asks the service to forget the applications and drops those it forgot from Apps; an
        /// application a live node uses stays. Returns the removed ones.
        /// </summary>
        public List<AppVM> RemoveApps(IEnumerable<AppVM> apps)
        {
            var list = apps.ToList();
            var removed = Model.RemoveApps(list.Select(x => x.AppId));
            var res = list.Where(x => removed.Contains(x.AppId)).ToList();
            foreach (var app in res)
                Apps.Remove(app);
            return res;
        }

        /// <summary>
        /// Base filters go in before the filters built on them, since a filter view model looks
        /// its base filters up in Filters; filters whose bases never show up go in last.
        /// </summary>
        void LoadFilters()
        {
            var pending = Model.Filters.ToList();
            while (pending.Count > 0)
            {
                var ready = pending.Where(x => x.BaseFilters == null || x.BaseFilters.All(id => FindFilter(id) != null)).ToList();
                if (ready.Count == 0)
                    ready = pending.ToList();

                foreach (var model in ready)
                {
                    AddFilter(model);
                    pending.Remove(model);
                }
            }
        }

        void LoadNetworks()
        {
            Networks.Clear();
            foreach (var ntw in Model.Networks)
                Networks.Add(new NetworkVM(this, ntw));
        }

        FilterVM FindFilter(string id)
        {
            return Filters.FirstOrDefault(x => x.Model.Id == id);
        }

        FilterVM AddFilter(Filter model)
        {
            var flt = FindFilter(model.Id);
            if (flt == null)
            {
                flt = FilterVM.Create(this, model);
                Filters.Add(flt);
            }
            return flt;
        }

        void AddRule(RuleVM rule)
        {
            Rules.Add(rule);
            rule.Filter?.OnRuleAdded(rule);
        }

        void RemoveRule(RuleVM rule)
        {
            Rules.Remove(rule);
            rule.Filter?.OnRuleRemoved(rule);
        }

        private void Model_FilterAdded(object sender, FilterUpdateEventArgs e)
        {
            if (_uiContext != null && Thread.CurrentThread != _uiThread)
            {
                _uiContext.Post(x => Model_FilterAdded(sender, e), null);
                return;
            }

            AddFilter(e.Info.Filter);
        }

        private void Model_FilterUpdated(object sender, FilterUpdateEventArgs e)
        {
            FindFilter(e.Info.Filter.Id)?.OnModelUpdated(e.Info);
        }

        private void Model_FilterRemoved(object sender, FilterUpdateEventArgs e)
        {
            var flt = FindFilter(e.Info.Filter.Id);
            if (flt == null)
                return;

            foreach (var rule in Rules.Where(x => x.Filter == flt).ToList())
            {
                RemoveRule(rule);
                MainVM.Current.OnRuleUpdated(new RuleArgs(rule, null));
            }
            Filters.Remove(flt);
        }

        private void Model_RuleAdded(object sender, RuleUpdateEventArgs e)
        {
            var rule = RuleVM.Create(e.Info.Rule, FindFilter(e.Info.FilterId));
            AddRule(rule);
            MainVM.Current.OnRuleUpdated(new RuleArgs(null, rule));
        }

        /// <summary>
        /// The old view model is replaced in Rules and in its filter's list, so holders of the old
        /// one can find it by reference in the RuleUpdated arguments.
        /// </summary>
        private void Model_RuleUpdated(object sender, RuleUpdateEventArgs e)
        {
            if (_uiContext != null && Thread.CurrentThread != _uiThread)
            {
                // A rule removed before the posted run is not brought back by its update.
                _uiContext.Post(x =>
                {
                    if (Rules.Any(r => r.Model.Id == e.Info.Rule.Id))
                        Model_RuleUpdated(sender, e);
                }, null);
                return;
            }

            var flt = FindFilter(e.Info.FilterId);
            var rule = RuleVM.Create(e.Info.Rule, flt);
            var old = Rules.FirstOrDefault(x => x.Model.Id == e.Info.Rule.Id);

            if (old == null)
            {
                AddRule(rule);
            }
            else
            {
                Rules[Rules.IndexOf(old)] = rule;
                if (old.Filter == flt)
                {
                    flt?.OnRuleUpdated(rule, old);
                }
                else
                {
                    old.Filter?.OnRuleRemoved(old);
                    flt?.OnRuleAdded(rule);
                }
            }
            MainVM.Current.OnRuleUpdated(new RuleArgs(old, rule));
        }

        private void Model_RuleRemoved(object sender, RuleUpdateEventArgs e)
        {
            var old = Rules.FirstOrDefault(x => x.Model.Id == e.Info.Rule.Id);
            if (old == null)
                return;

            RemoveRule(old);
            MainVM.Current.OnRuleUpdated(new RuleArgs(old, null));
        }

        private void Model_NetworksChanged(object sender, EventArgs e)
        {
            LoadNetworks();
        }

        private void Model_NotificationAdded(object sender, NLNotificationEventArgs e)
        {
            NotificationAdded?.Invoke(this, new NotificationEventArgs(this, new NotificationVM(this, e.Notification)) { Updated = e.Updated });
        }

        private void Model_NotificationRemoved(object sender, NLNotificationEventArgs e)
        {
            NotificationRemoved?.Invoke(this, new NotificationEventArgs(this, new NotificationVM(this, e.Notification)));
        }
    }
}
