/*
 * View models for a picker that lists applications, store apps, services and filters. The abstract
 * item base holds a bindable visibility flag and a case-insensitive substring test, and each
 * subclass chooses which of its strings the search checks. AppSelectorVM loads its four lists
 * lazily: the first read of any list property marks the state as loaded and posts LoadApps to the
 * current synchronization context. LoadApps builds each enabled list and assigns it through a
 * notifying setter. Changing SearchString runs every loaded item's ApplySearchString through
 * Items, which sets IsVisible on each one.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service.AppList;
using System.Threading;

namespace NLClientApp.Modules.AppSelector
{
    public abstract class AppSelectorItemVM : ViewModel
    {
        /// <summary>
        /// Visibility starts as true, so every item shows until a search string is applied.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        private bool _isVisible = true;

        public abstract void ApplySearchString(string searchString);

        /// <summary>
        /// The match uses invariant culture and ignores case. An empty substr matches everything,
        /// because IndexOf returns 0 for it. A null str throws, which is why FltItemVM passes
        /// Filter.Name ?? "".
        /// </summary>
        public bool IsSearchMatch(string str, string substr)
        {
            return str.IndexOf(substr, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }


        public abstract AppId AppId { get; }
        public abstract string Name { get; }
        public abstract string DisplayName { get; }
        public abstract INodeWithFilter NodeWithFilter { get; }
    }

    public class FltItemVM : AppSelectorItemVM
    {
        public FilterVM Filter { get; protected set; }
        /// <summary>
        /// Filters have no AppId, and LoadApps does not filter this list on AppId.
        /// </summary>
        public override AppId AppId => null;
        public override string Name => Filter.Name;
        public override string DisplayName => Filter.NameOrFullName;
        public override INodeWithFilter NodeWithFilter => Filter;

        public FltItemVM(FilterVM filter)
        {
            if (filter == null) throw new ArgumentNullException();
            Filter = filter;
        }

        public override void ApplySearchString(string searchString)
        {
            IsVisible = IsSearchMatch(Filter.BaseName, searchString) || IsSearchMatch(Filter.Name ?? "", searchString);
        }
    }

    public class StoreAppItemVM : AppSelectorItemVM
    {
        AppId _appId;

        public AppListStoreItem Item { get; protected set; }
        public override string Name => Item.Name;
        public override string DisplayName { get; }
        public AppVM App { get; }
        public override AppId AppId => _appId;
        public override INodeWithFilter NodeWithFilter => App;

        public StoreAppItemVM(NLClientVM client, AppListStoreItem item)
        {
            if (item == null) throw new ArgumentNullException();

            Item = item;
            // The store app is identified only by its package Sid, with a null path.
            _appId = new AppId(null, Item.Sid);
            DisplayName = IndirectString.Translate(item.DisplayName, item.Name);
            App = AppVM.Create(client, new StoreAppInfo(AppId));
        }

        public override void ApplySearchString(string searchString)
        {
            // The search checks the raw Item.DisplayName, not the translated DisplayName shown to
            // the user.
            IsVisible = IsSearchMatch(Item.Name, searchString) || IsSearchMatch(Item.DisplayName, searchString);
        }
    }

    public class SvcItemVM : AppSelectorItemVM
    {
        AppId _appId;

        public AppListSvcItem Item { get; protected set; }
        public override string Name => Item.Name;
        public override string DisplayName => Item.DisplayName;
        public override AppId AppId => _appId;
        public AppVM App { get; }
        public override INodeWithFilter NodeWithFilter => App;

        public SvcItemVM(NLClientVM client, AppListSvcItem item)
        {
            if (item == null) throw new ArgumentNullException();

            Item = item;

            // Example: the Path "C:\Windows\system32\svchost.exe" -k grp loses its quotes, then
            // GetExtension gives ".exe -k grp", which the split cuts to ".exe". Recombining with
            // the directory and file name yields C:\Windows\system32\svchost.exe, with the
            // arguments stripped.
            try
            {
                var tmpPath = Item.Path.Replace("\"", "");
                var ext = System.IO.Path.GetExtension(tmpPath).Split(' ')[0];
                tmpPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(tmpPath), System.IO.Path.GetFileNameWithoutExtension(tmpPath) + ext);

                // Only svchost paths keep the service Sid in the AppId. All other services are
                // keyed by their path alone.
                if (tmpPath.Contains("svchost.exe"))
                {
                    _appId = new AppId(tmpPath, Item.Sid);
                }
                else
                {
                    _appId = new AppId(tmpPath, null);
                }

                App = AppVM.Create(client, new SvcAppInfo(AppId));
            }
            catch
            {
                return;
            }
        }

        public override void ApplySearchString(string searchString)
        {
            IsVisible = IsSearchMatch(Name, searchString) || IsSearchMatch(DisplayName, searchString);
        }
    }

    public class AppSelectorVM : ViewModel
    {
        /// <summary>
        /// This is set before loading starts, so the list getters trigger only one load.
        /// </summary>
        private bool _loaded = false;

        public NLClientVM Client { get; protected set; }
        public bool ShowApps { get; set; } = true;
        public bool ShowStoreApps { get; set; } = true;
        public bool ShowServices { get; set; } = true;
        public bool ShowFilters { get; set; } = true;

        /// <summary>
        /// Reading any of the four list getters starts the load of all of them. Each getter returns
        /// null until LoadApps assigns its list, and the setter's change notification then
        /// refreshes the bindings.
        /// </summary>
        public List<SvcItemVM> Services
        {
            get
            {
                if (!_loaded) StartLoadingApps();
                return _services;
            }
            set => SetProperty(ref _services, value);
        }
        private List<SvcItemVM> _services;

        public List<StoreAppItemVM> StoreApps
        {
            get
            {
                if (!_loaded) StartLoadingApps();
                return _storeApps;
            }
            set => SetProperty(ref _storeApps, value);
        }
        private List<StoreAppItemVM> _storeApps;

        public List<AppItemVM> Apps
        {
            get
            {
                if (!_loaded) StartLoadingApps();
                return _apps;
            }
            set => SetProperty(ref _apps, value);
        }
        private List<AppItemVM> _apps;

        public List<FltItemVM> Filters
        {
            get
            {
                if (!_loaded) StartLoadingApps();
                return _filters;
            }
            set => SetProperty(ref _filters, value);
        }
        private List<FltItemVM> _filters;

        /// <summary>
        /// The equality check avoids running a search over every item when the value is unchanged.
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString != value)
                {
                    SetProperty(ref _searchString, value);
                    ApplySearchString();
                }
            }
        }
        private string _searchString;

        /// <summary>
        /// Yields apps, then store apps, services and filters, skipping lists that are still null.
        /// Reading this starts the load as well.
        /// </summary>
        public IEnumerable<AppSelectorItemVM> Items
        {
            get
            {
                if (Apps != null)
                {
                    foreach (var app in Apps)
                    {
                        yield return app;
                    }
                }

                if (StoreApps != null)
                {
                    foreach (var storeApp in StoreApps)
                    {
                        yield return storeApp;
                    }
                }

                if (Services != null)
                {
                    foreach (var svc in Services)
                    {
                        yield return svc;
                    }
                }

                if (Filters != null)
                {
                    foreach (var flt in Filters)
                    {
                        yield return flt;
                    }
                }
            }
        }

        public AppSelectorItemVM SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }
        private AppSelectorItemVM _selectedItem;

        public AppSelectorVM(NLClientVM client)
        {
            // Falls back to the main view model's active client and throws if neither is
            // available.
            Client = client ?? MainVM.Current?.ActiveClient;
            if (Client == null)
            {
                throw new ArgumentNullException("service");
            }
        }

        private void StartLoadingApps()
        {
            _loaded = true;

            // Posting defers the async load out of the property getter that triggered it. It
            // requires a non-null SynchronizationContext.Current, such as the UI thread's.
            SynchronizationContext.Current.Post(async ctx =>
            {
                await LoadApps();
            }, null);
        }

        /// <summary>
        /// Apps are built synchronously from Client.Apps. Services and store apps are awaited one
        /// after the other, and each list is assigned only once fully built. Lists whose Show flag
        /// is false stay null.
        /// </summary>
        private async Task LoadApps()
        {
            if (ShowApps)
            {
                Apps = Client.Apps
                    .Select(x => new AppItemVM(x))
                    .Where(x => x.AppId != null)
                    .ToList();
            }

            if (ShowServices)
            {
                var svcs = await Client.Model.GetInstalledServicesAsync();
                Services = svcs
                    .Select(x => new SvcItemVM(Client, x))
                    .Where(x => x.AppId != null)
                    .ToList();
            }

            if (ShowStoreApps)
            {
                var storeApps = await Client.Model.GetInstalledStoreAppsAsync();
                StoreApps = storeApps
                    .Select(x => new StoreAppItemVM(Client, x))
                    .Where(x => x.AppId != null)
                    .ToList();
            }

            if (ShowFilters)
            {
                // Filters that belong to an application are excluded, leaving only standalone
                // filters.
                Filters = Client.Filters
                    .Where(x => !x.Model.IsAppFilter())
                    .Select(x => new FltItemVM(x))
                    .ToList();
            }
        }

        /// <summary>
        /// Only items already loaded are filtered. Items loaded later start visible until
        /// SearchString changes again.
        /// </summary>
        private void ApplySearchString()
        {
            foreach (var item in Items)
            {
                item.ApplySearchString(SearchString);
            }
        }
    }
}
