/*
 * View model for the statistics view. It holds the option lists and selections for time grouping,
 * grouping key and data type, the time and zone selectors, and a tree of checkable filter nodes.
 * The constructor builds one tree root with an empty group per StatsFilterPositionByType member.
 * The Add...ToFilterTV methods and the AppList setter then refill single groups, and the Check...
 * methods tick nodes in them. GenerateFilterList turns the selected zone item, a given filter or,
 * for the custom zone, the checked nodes into a list of filter groups. Several setters raise
 * PropertyChanged for data binding, and a zone change clears the pre-selected filter and raises
 * ZoneItemSelectionChanged.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLClientApp.Stats.TimeSelector;
using NLClientApp.Stats.ZoneSelector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace NLClientApp.Stats
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that bound views refresh whenever RaisePropertyChanged
    /// is called.
    /// </summary>
    public class StatsVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for FilterTVRoot; it holds a single root node whose children are the
        /// groups, created in StatsFilterPositionByType order.
        /// </summary>
        private List<StatsFilterTVNode> _filterTVRoot;

        private StatsCnnTotals _cnnTotals;
        private ObservableCollection<StatsDisplayTimeBy> _displayTimeByList;
        private StatsDisplayTimeBy _selectedDisplayTimeByType;

        private ObservableCollection<StatsDisplayBy> _displayByList;
        private StatsDisplayBy _selectedDisplayByType;

        private ObservableCollection<StatsDataType> _dataTypeList;
        private StatsDataType _selectedDataType;

        private ObservableCollection<StatsAppPath> _appList;

        private TimeSelectorVM _timeSelector;

        // zone selector
        private List<ZoneSelectorItem> _zoneSelectorItems;
        private ZoneSelectorItem _selectedZoneItem;
        /// <summary>
        /// Carries the newly selected zone item type to ZoneItemSelectionChanged handlers.
        /// </summary>
        public class ZoneItemSelectionChanged_EventArgs : EventArgs
        {
            /// <summary>
            /// The SelectedZoneItem setter never assigns this, so handlers always receive false
            /// from it.
            /// </summary>
            public bool DontSet;
            public ZoneSelectorItemType Type;
        }

        /// <summary>
        /// Raised by the SelectedZoneItem setter only when the selection changes, after
        /// PropertyChanged has been raised.
        /// </summary>
        public event EventHandler<ZoneItemSelectionChanged_EventArgs> ZoneItemSelectionChanged;

        // selected (but not yet shown) filter
        private Filter _preSelectedFilter;

        //null gives "all" result
        public List<List<Filter>> GenerateFilterList(ObservableCollection<FilterVM> fltList, Filter selFilter)
        {
            // Each inner list is one group of filters. When nothing applies, for example zone item
            // All with no selFilter, the result is an empty list.
            var result = new List<List<Filter>>();

            // Zone items other than Custom give at most two single-filter groups: the zone's
            // predefined filter first, then selFilter.
            if (SelectedZoneItem.ItemType != ZoneSelectorItemType.Custom)
            {
                //add pre-selected filter if different "predefined filter" selected in zone selector (it is not valid a filter and predefined filter to exist together, given the current zone item)
                //added as 1st item to be loaded also when/if 2nd filter fails
                if (selFilter == null || selFilter.Type != FilterType.Exception)
                {
                    // Reached only when selFilter is absent or is not an Exception-type filter.
                    // InternetZone maps to the zone filter named "Internet", LocalNetworkZone maps
                    // to "LocalNetwork", and All maps to null, so All adds no zone group.
                    var fltName = SelectedZoneItem.ItemType == ZoneSelectorItemType.InternetZone ? "Internet" : (SelectedZoneItem.ItemType == ZoneSelectorItemType.LocalNetworkZone ? "LocalNetwork" : null);
                    // The name match is exact and also requires IsZone. Filters with the same name
                    // that are not zones are ignored.
                    var fltListZoned = fltName == null ? null : new ObservableCollection<FilterVM>(fltList.Where(x => x.IsZone && x.Name.Equals(fltName)));
                    if (fltListZoned != null)
                    {
                        var flist = new List<Filter>();
                        // fltListZoned is non-null whenever a name was chosen, so First() throws
                        // InvalidOperationException if fltList has no zone with that name.
                        flist.Add(fltListZoned.First().Model);
                        result.Add(flist);
                    }

                }
                // PreSelectedFilter - range checkbox; selected by range click or showing individual connections (clicking on app, user, etc.)
                if (selFilter != null)
                {
                    // selFilter always forms its own group, placed after the zone group when there
                    // is one; for example, InternetZone with a user filter gives [[Internet],
                    // [user filter]].
                    var flist = new List<Filter>();
                    flist.Add(selFilter);
                    result.Add(flist); // 2nd rule
                }
            }
            else
            {
                // for custom zone
                var filtersRootNode = FilterTVRoot[0];
                // Walks the group nodes (Zones, Apps, Users, Filters, Networks, Protocols) under
                // the single root; each qualifying group becomes one inner list.
                foreach (var node in filtersRootNode.Children)
                {
                    // Groups without children are skipped before their check state is read.
                    if (node.Children.Count > 0)
                    {
                        // Any group state other than false passes here, while children below must
                        // be exactly true to contribute their filter.
                        if (node.IsChecked != false)
                        {
                            var flist = new List<Filter>();
                            foreach (var chnode in node.Children)
                            {
                                if (chnode.IsChecked == true)
                                {
                                    flist.Add(chnode.Filter);
                                }
                            }
                            // A group that passes but has no child ticked adds nothing; for
                            // example, two ticked apps and no ticked users give [[app1, app2]].
                            if (flist.Count > 0)
                            {
                                result.Add(flist);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the group skeleton during construction so that every later method can index
        /// FilterTVRoot[0].Children at once.
        /// </summary>
        public StatsVM()
        {
            GenerateFilterTVRoot();
        }
        private void GenerateFilterTVRoot()
        {
            // This local hides the field of the same name; the field is set only through the
            // FilterTVRoot setter at the end, which also raises PropertyChanged.
            StatsFilterTVNode _filterTVRoot = new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersAll"), LangExtension.GetString("StatsFiltersAllTT"), null, null);
            _filterTVRoot.IsExpanded = true;

            // Visits each member before Count in value order, so the groups are created in enum
            // order, which the index-based lookups elsewhere depend on.
            for (int i = 0; i < (int)StatsFilterPositionByType.Count; i++)
            {
                switch ((StatsFilterPositionByType)i)
                {
                    case StatsFilterPositionByType.Apps:
                        // The created nodes are not stored; each receives its parent as the last
                        // argument, and later code reaches them only through
                        // FilterTVRoot[0].Children[index].
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersApplications"), LangExtension.GetString("StatsFiltersApplications"), null, _filterTVRoot);
                        break;
                    case StatsFilterPositionByType.Filters:
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersFilters"), LangExtension.GetString("StatsFiltersFilters"), null, _filterTVRoot);
                        break;
                    case StatsFilterPositionByType.Zones:
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersZones"), LangExtension.GetString("StatsFiltersZones"), null, _filterTVRoot);
                        break;
                    case StatsFilterPositionByType.Protocols:
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersProtocols"), LangExtension.GetString("StatsFiltersProtocolsTT"), null, _filterTVRoot);
                        break;
                    case StatsFilterPositionByType.Networks:
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersNetworks"), LangExtension.GetString("StatsFiltersNetworks"), null, _filterTVRoot);
                        break;
                    case StatsFilterPositionByType.Users:
                        new StatsFilterTVNode(null, LangExtension.GetString("StatsFiltersUsers"), LangExtension.GetString("StatsFiltersUsers"), null, _filterTVRoot);
                        break;
                }
            }
            // Wraps the root in a one-element list; every other method reads element 0.
            FilterTVRoot = new List<StatsFilterTVNode>() { _filterTVRoot };
        }
        public void AddProtocolsToFilterTV()
        {
            // The group is cleared first, so repeated calls replace its entries instead of
            // appending duplicates; the same holds for the other Add methods.
            int idx = (int)StatsFilterPositionByType.Protocols;
            // clear item
            FilterTVRoot[0].Children[idx].Children.Clear();

            Filter filter;
            // Each protocol node filters on the IP protocol number through FFProtocolEqual: 6 for
            // TCP, 17 for UDP, 1 for ICMP.
            filter = new Filter("statsProtoFilterTCP"); filter.Functions.Add(new FFProtocolEqual(6));
            new StatsFilterTVNode(null, LangExtension.GetString("StatsProtoTCP"), LangExtension.GetString("StatsProtoTCPTT"), filter, FilterTVRoot[0].Children[idx]);
            filter = new Filter("statsProtoFilterUDP"); filter.Functions.Add(new FFProtocolEqual(17));
            new StatsFilterTVNode(null, LangExtension.GetString("StatsProtoUDP"), LangExtension.GetString("StatsProtoUDPTT"), filter, FilterTVRoot[0].Children[idx]);
            filter = new Filter("statsProtoFilterICMP"); filter.Functions.Add(new FFProtocolEqual(1));
            new StatsFilterTVNode(null, LangExtension.GetString("StatsProtoICMP"), LangExtension.GetString("StatsProtoICMP"), filter, FilterTVRoot[0].Children[idx]);

        }
        /// <summary>
        /// Called from the AppList setter, so AppList is already sorted by ShortName here. App
        /// nodes get no Id and keep the full path as tooltip, which CheckAppNodeByPath matches on.
        /// </summary>
        private void AddAppListToFilterTV()
        {
            int idx = (int)StatsFilterPositionByType.Apps;
            // clear item
            FilterTVRoot[0].Children[idx].Children.Clear();

            foreach (var app in AppList)
            {
                Filter filter = new Filter("statsAppFilter");
                filter.Functions.Add(new FFPathEqual(app.Path));
                new StatsFilterTVNode(null, app.ShortName, app.Path, filter, FilterTVRoot[0].Children[idx]);
            }
        }
        /// <summary>
        /// Ticks the first Networks node whose Id equals id and returns true; returns false,
        /// changing nothing, if none matches.
        /// </summary>
        public bool CheckNetworkNodeById(string id)
        {
            int idx = (int)StatsFilterPositionByType.Networks;
            foreach (var node in FilterTVRoot[0].Children[idx].Children)
            {
                if (node.Id.Equals(id))
                {
                    node.IsChecked = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Searches Filters first and then Zones, because AddFilterListToFilterTV splits filters
        /// between those two groups by IsZone; only the first match is ticked.
        /// </summary>
        public bool CheckFilterNodeById(string id)
        {
            int idx = (int)StatsFilterPositionByType.Filters;
            foreach (var node in FilterTVRoot[0].Children[idx].Children)
            {
                if (node.Id.Equals(id))
                {
                    node.IsChecked = true;
                    return true;
                }
            }
            idx = (int)StatsFilterPositionByType.Zones;
            foreach (var node in FilterTVRoot[0].Children[idx].Children)
            {
                if (node.Id.Equals(id))
                {
                    node.IsChecked = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches on ToolTip because app nodes store their full path there; string.Equals compares
        /// ordinally, so the case must match exactly.
        /// </summary>
        public bool CheckAppNodeByPath(string path)
        {
            int idx = (int)StatsFilterPositionByType.Apps;
            foreach (var node in FilterTVRoot[0].Children[idx].Children)
            {
                if (node.ToolTip.Equals(path))
                {
                    node.IsChecked = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Each user becomes a node that filters by SID through FFUserEqual, with tooltip "SID: "
        /// plus the SID and no Id; duplicate users give duplicate nodes.
        /// </summary>
        public void AddUserListToFilterTV(List<UserInfo> userList)
        {
            int idx = (int)StatsFilterPositionByType.Users;
            // clear item
            FilterTVRoot[0].Children[idx].Children.Clear();

            foreach (var user in userList)
            {
                Filter filter = new Filter("statsUserFilter");
                filter.Functions.Add(new FFUserEqual(user.Sid));
                new StatsFilterTVNode(null, user.Name, "SID: " + user.Sid, filter, FilterTVRoot[0].Children[idx]);
            }
        }
        /// <summary>
        /// Network nodes carry the model Id so CheckNetworkNodeById can find them, show the
        /// connection name as tooltip, and use the filter built by CreateNodeFilter.
        /// </summary>
        public void AddNetworkListToFilterTV(ObservableCollection<NetworkVM> netList)
        {
            int idx = (int)StatsFilterPositionByType.Networks;
            // clear item
            FilterTVRoot[0].Children[idx].Children.Clear();

            foreach (var net in netList)
            {
                StatsFilterTVNode node = new StatsFilterTVNode(net.Model.Id, net.Name, net.ConnectionName, net.CreateNodeFilter().Model, FilterTVRoot[0].Children[idx]);
            }
        }
        /// <summary>
        /// Clears both Zones and Filters, then puts each FilterVM into Zones when IsZone is true
        /// and into Filters otherwise, keeping input order; the full name serves as both label and
        /// tooltip.
        /// </summary>
        public void AddFilterListToFilterTV(ObservableCollection<FilterVM> fltList)
        {
            int idx_zones = (int)StatsFilterPositionByType.Zones;
            int idx = (int)StatsFilterPositionByType.Filters;
            //clear items
            FilterTVRoot[0].Children[idx_zones].Children.Clear();
            FilterTVRoot[0].Children[idx].Children.Clear();

            foreach (var flt in fltList)
            {
                new StatsFilterTVNode(flt.Model.Id, flt.FullName, flt.FullName, flt.Model, FilterTVRoot[0].Children[(flt.IsZone ? idx_zones : idx)]);
            }
        }

        /// <summary>
        /// The getter never returns null; it creates an empty list if none was set.
        /// </summary>
        public List<StatsFilterTVNode> FilterTVRoot
        {
            get
            {
                if (_filterTVRoot == null)
                {
                    _filterTVRoot = new List<StatsFilterTVNode>();
                }
                return _filterTVRoot;
            }
            set
            {
                _filterTVRoot = value;
                RaisePropertyChanged("FilterTVRoot");
            }
        }
        /// <summary>
        /// Lazily creates an all-zero totals object, so reads never get null.
        /// </summary>
        public StatsCnnTotals CnnTotals
        {
            get
            {
                if (_cnnTotals == null)
                {
                    _cnnTotals = new StatsCnnTotals(0, 0, 0, 0, 0, 0);
                }
                return _cnnTotals;
            }
            set
            {
                _cnnTotals = value;
                RaisePropertyChanged("CnnTotals");
            }
        }
        /// <summary>
        /// First access creates both options and, through the assignment inside Add, makes Normal
        /// the selection via the setter, which raises PropertyChanged for
        /// SelectedDisplayTimeByType.
        /// </summary>
        public ObservableCollection<StatsDisplayTimeBy> DisplayTimeByList
        {
            get
            {
                if (_displayTimeByList == null)
                {
                    _displayTimeByList = new ObservableCollection<StatsDisplayTimeBy>();
                    _displayTimeByList.Add(SelectedDisplayTimeByType = new StatsDisplayTimeBy(StatsDisplayTimeByType.Normal));
                    _displayTimeByList.Add(new StatsDisplayTimeBy(StatsDisplayTimeByType.Hours24));
                }
                return _displayTimeByList;
            }
            set
            {
                _displayTimeByList = value;
                RaisePropertyChanged("DisplayTimeByList");
            }
        }
        /// <summary>
        /// If this is read before the list exists, the list's lazy init already sets the field
        /// through the setter, and index 0 (the same Normal object) is then stored again here.
        /// </summary>
        public StatsDisplayTimeBy SelectedDisplayTimeByType
        {
            get
            {
                if (_selectedDisplayTimeByType == null)
                {
                    _selectedDisplayTimeByType = DisplayTimeByList[0];
                }
                return _selectedDisplayTimeByType;
            }
            set
            {
                // Compares by Type, not by reference, so an assigned object with the same Type is
                // ignored and raises nothing; once a selection exists, a null value throws on
                // value.Type.
                if (_selectedDisplayTimeByType == null || _selectedDisplayTimeByType.Type != value.Type)
                {
                    _selectedDisplayTimeByType = value;
                    RaisePropertyChanged("SelectedDisplayTimeByType");
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as DisplayTimeByList, with Apps preselected.
        /// </summary>
        public ObservableCollection<StatsDisplayBy> DisplayByList
        {
            get
            {
                if (_displayByList == null)
                {
                    _displayByList = new ObservableCollection<StatsDisplayBy>();
                    _displayByList.Add(SelectedDisplayByType = new StatsDisplayBy(StatsDisplayByType.Apps));
                    _displayByList.Add(new StatsDisplayBy(StatsDisplayByType.Users));
                    _displayByList.Add(new StatsDisplayBy(StatsDisplayByType.Countries));
                }
                return _displayByList;
            }
            set
            {
                _displayByList = value;
                RaisePropertyChanged("DisplayByList");
            }
        }
        /// <summary>
        /// Same Type-based change check as SelectedDisplayTimeByType.
        /// </summary>
        public StatsDisplayBy SelectedDisplayByType
        {
            get
            {
                if (_selectedDisplayByType == null)
                {
                    _selectedDisplayByType = DisplayByList[0];
                }
                return _selectedDisplayByType;
            }
            set
            {
                if (_selectedDisplayByType == null || _selectedDisplayByType.Type != value.Type)
                {
                    _selectedDisplayByType = value;
                    RaisePropertyChanged("SelectedDisplayByType");
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as DisplayTimeByList, with All preselected.
        /// </summary>
        public ObservableCollection<StatsDataType> DataTypeList
        {
            get
            {
                if (_dataTypeList == null)
                {
                    _dataTypeList = new ObservableCollection<StatsDataType>();
                    _dataTypeList.Add(SelectedDataType = new StatsDataType(StatsDataViewType.All));
                    _dataTypeList.Add(new StatsDataType(StatsDataViewType.Payload));
                    _dataTypeList.Add(new StatsDataType(StatsDataViewType.Overhead));
                }
                return _dataTypeList;
            }
            set
            {
                _dataTypeList = value;
                RaisePropertyChanged("DataTypeList");
            }
        }
        /// <summary>
        /// Same Type-based change check as SelectedDisplayTimeByType.
        /// </summary>
        public StatsDataType SelectedDataType
        {
            get
            {
                if (_selectedDataType == null)
                {
                    _selectedDataType = DataTypeList[0];
                }
                return _selectedDataType;
            }
            set
            {
                if (_selectedDataType == null || _selectedDataType.Type != value.Type)
                {
                    _selectedDataType = value;
                    RaisePropertyChanged("SelectedDataType");
                }
            }
        }

        public ObservableCollection<StatsAppPath> AppList
        {
            get
            {
                if (_appList == null)
                {
                    _appList = new ObservableCollection<StatsAppPath>();
                }
                return _appList;
            }
            // Stores a new collection sorted by ShortName instead of the passed instance, then
            // rebuilds the Apps group. No PropertyChanged is raised for AppList. OrderBy is
            // stable, so equal short names keep their input order.
            set
            {
                _appList = value;
                _appList = new ObservableCollection<StatsAppPath>(_appList.OrderBy(x => x.ShortName));
                AddAppListToFilterTV();
            }
        }

        /// <summary>
        /// Created on first read; there is no setter, so the same instance lives as long as this
        /// view model.
        /// </summary>
        public TimeSelectorVM TimeSelector
        {
            get
            {
                if (_timeSelector == null)
                {
                    _timeSelector = new TimeSelectorVM();
                }
                return _timeSelector;
            }
        }

        /// <summary>
        /// Builds one item per ZoneSelectorItemType value in value order (All, InternetZone,
        /// LocalNetworkZone, Custom). It selects All by writing the field directly, so neither
        /// PropertyChanged nor ZoneItemSelectionChanged fires for this initial choice.
        /// </summary>
        public IEnumerable<ZoneSelectorItem> ZoneSelectorItems
        {
            get
            {
                if (_zoneSelectorItems == null)
                {
                    _zoneSelectorItems = Enum.GetValues(typeof(ZoneSelectorItemType)).Cast<ZoneSelectorItemType>().Select(x => new ZoneSelectorItem(x)).ToList();
                    _selectedZoneItem = _zoneSelectorItems.FirstOrDefault();
                }
                return _zoneSelectorItems;
            }
        }
        /// <summary>
        /// Reading this first forces ZoneSelectorItems to build, so the first read returns All
        /// rather than null; GenerateFilterList relies on a non-null value.
        /// </summary>
        public ZoneSelectorItem SelectedZoneItem
        {
            get
            {
                if (_zoneSelectorItems == null)
                {
                    _ = ZoneSelectorItems;
                }
                return _selectedZoneItem;
            }
            set
            {
                // Only a different instance counts as a change. The pre-selected filter is dropped
                // before notifying, so both PropertyChanged and ZoneItemSelectionChanged handlers
                // already see PreSelectedFilter as null.
                if (_selectedZoneItem != value)
                {
                    _selectedZoneItem = value;
                    PreSelectedFilter = null;
                    RaisePropertyChanged(nameof(SelectedZoneItem));

                    ZoneItemSelectionChanged_EventArgs e = new ZoneItemSelectionChanged_EventArgs();
                    e.Type = value.ItemType;
                    ZoneItemSelectionChanged?.Invoke(this, e);
                }
            }
        }
        /// <summary>
        /// Plain storage with no change notification; it is cleared whenever SelectedZoneItem
        /// changes.
        /// </summary>
        public Filter PreSelectedFilter
        {
            get
            {
                return _preSelectedFilter;
            }
            set
            {
                _preSelectedFilter = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler that unsubscribes
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
