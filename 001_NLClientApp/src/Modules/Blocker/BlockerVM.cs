/*
 * Builds the view model behind a blocker screen that groups a client's firewall rules into
 * weight-ordered groups of table rows. It also keeps a list of one-click block toggles for zone
 * and any-type filters. Setting Client subscribes to the client's rule and filter collections and
 * rebuilds everything through ReloadRules; later collection events add, remove or replace rules
 * incrementally. Every group's row view shares one RowSorter and the RowFilter predicate, so a
 * sort or filter change only refreshes views. Rule additions and removals also update the matching
 * quick blocker item and can reset the sort choice.
 */
using Locktime.Wpf.MarkupExtensions;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using NLClientApp.FwrManager;
using NLClientApp.MainWindow;
using NLClientApp.Modules.RuleTable;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace NLClientApp.Modules.Blocker
{
    class BlockerVM : NLClientApp.Core.ViewModel
    {
        /// <summary>
        /// Backing field for Client; event subscriptions are moved in the setter, so assign through
        /// the property.
        /// </summary>
        NLClientVM _client;
        public RuleDataFilter DataFilter { get; } = new RuleDataFilter();
        public ObservableCollection<QuickBlockerItem> QuickBlockerItems { get; } = new ObservableCollection<QuickBlockerItem>();
        public ObservableCollection<RuleGroup> RuleGroups { get; } = new ObservableCollection<RuleGroup>();

        public List<SortByOption> SortyByList { get; }
        RowSorter _rowSorter;
        public BlockerSortBy SortBy
        {
            get => _rowSorter.SortBy;
            set
            {
                if (_rowSorter.SortBy != value)
                {
                    _rowSorter.SortBy = value;
                    if (SortDescending)
                    {
                        SortDescending = false;
                    }
                    else
                    {
                        RefreshRowsAsync();
                    }

                    OnPropertyChanged(nameof(SortBy));
                }
            }
        }

        public bool SortDescending
        {
            get => _rowSorter.SortDirecion == -1;
            set
            {
                int dir = value ? -1 : 1;
                if (_rowSorter.SortDirecion != dir)
                {
                    _rowSorter.SortDirecion = dir;
                    RefreshRowsAsync();
                    OnPropertyChanged(nameof(SortDescending));
                }
            }
        }

        GroupSorter _groupSorter = new GroupSorter();

        public BlockerVM()
        {
            DataFilter.Changed += DataFilter_Changed;
            // Starts sorted by name ascending, and builds the groups for weights 0 to 3 so they
            // exist before any rule arrives.
            _rowSorter = new RowSorter(BlockerSortBy.Name) { SortBy = BlockerSortBy.Name };
            for(int i = 0; i <= 3; i++)
            {
                AddRuleGroup(i);
            }

            var view = CollectionViewSource.GetDefaultView(RuleGroups) as ListCollectionView;
            // Items that are not a RuleGroup pass; only the weight 0 group is hidden from the
            // group list.
            view.Filter = (value) => !(value is RuleGroup group) || group.Weight != 0;
            // GroupSorter orders groups by ascending weight, so groups created later on demand
            // still appear in weight order.
            view.CustomSort = _groupSorter;

            // One option per BlockerSortBy value, in the order the enum defines them.
            SortyByList= Enum.GetValues(typeof(BlockerSortBy)).OfType<BlockerSortBy>().Select(x => new SortByOption(x)).ToList();
        }

        /// <summary>
        /// Re-sorts and re-filters every group's rows later, at ContextIdle priority on the calling
        /// thread's dispatcher, instead of during the property set.
        /// </summary>
        void RefreshRowsAsync()
        {
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                foreach (var group in RuleGroups)
                {
                    (CollectionViewSource.GetDefaultView(group.Rows) as ListCollectionView).Refresh();
                }
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Null when there is no current main window of the MainWindow type.
        /// </summary>
        public FwrManager.FwrManager FwrManager => (Application.Current.MainWindow as MainWindow.MainWindow)?.FwrManager;
        public NLClientVM Client
        {
            get => _client;
            // Detaches handlers from the old client before attaching to the new one, so events
            // from the old client stop reaching this model. With a null client, ReloadRules only
            // clears the quick blocker list.
            set
            {
                if (_client != value)
                {
                    if (_client != null)
                    {
                        _client.Rules.CollectionChanged -= Rules_CollectionChanged;
                        _client.Filters.CollectionChanged -= Filters_CollectionChanged;
                    }
                    _client = value;
                    if (_client != null)
                    {
                        _client.Rules.CollectionChanged += Rules_CollectionChanged;
                        _client.Filters.CollectionChanged += Filters_CollectionChanged;
                    }
                    // ReloadRules only runs on a real change, but PropertyChanged below is raised
                    // on every assignment.
                    ReloadRules();
                }
                OnPropertyChanged(nameof(Client));
            }
        }

        /// <summary>
        /// Every group's row view is given the shared sorter and RowFilter as the group is created,
        /// so groups made on demand behave like the initial four.
        /// </summary>
        RuleGroup AddRuleGroup(int weight)
        {
            var group = new RuleGroup(weight);
            var view = CollectionViewSource.GetDefaultView(group.Rows) as ListCollectionView;
            view.CustomSort = _rowSorter;
            view.Filter = RowFilter;
            RuleGroups.Add(group);
            return group;
        }
        /// <summary>
        /// Negative weights are clamped to 0, because the RuleGroup constructor throws on them. A
        /// missing weight, such as 7, gets a new group.
        /// </summary>
        public RuleGroup GetRuleGroup(int weight)
        {
            if (weight < 0)
                weight = 0;
            var group = RuleGroups.FirstOrDefault(x => x.Weight == weight);
            if (group == null)
            {
                group = AddRuleGroup(weight);
            }

            return group;
        }

        /// <summary>
        /// Items start with no rules and therefore not blocked; ReloadRules calls this before
        /// re-adding rules so that OnRuleAdded can attach rules to these fresh items.
        /// </summary>
        void AddQuickBlockerItems()
        {
            QuickBlockerItems.Clear();
            if (_client == null)
                return;
            var items = _client.Filters
                .Where(x => x.IsZone || x.IsAny)
                .OrderBy(x => x.Name)
                .Select(x => new QuickBlockerItem(x));

            foreach (var item in items)
            {
                QuickBlockerItems.Add(item);
            }
        }

        private void Rules_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Replace are handled; other actions such as Reset or Move change
            // nothing here.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var rule in e.NewItems.OfType<FwRuleVM>())
                {
                    AddRule(rule);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var rule in e.OldItems.OfType<FwRuleVM>())
                {
                    RemoveRule(rule);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace && e.OldItems != null && e.NewItems != null)
            {
                // Replace pairs old and new rules by position and stops at the end of the shorter
                // list.
                var enOld = e.OldItems.OfType<FwRuleVM>().GetEnumerator();
                var enNew = e.NewItems.OfType<FwRuleVM>().GetEnumerator();
                var selectedNode = MainVM.Current.SelectedNode;

                while (enOld.MoveNext() && enNew.MoveNext())
                {
                    UpdateRule(enOld.Current, enNew.Current);
                }
            }
        }

        /// <summary>
        /// A weight of 0 means use the filter's effective weight; for example, a filter with
        /// effective weight 3 gets its empty row in group 3.
        /// </summary>
        public RuleTableRow AddEmptyRow(FilterVM filter, int weight = 0)
        {
            if (weight == 0)
                weight = filter.Model.EffectiveWeight;
            return GetRuleGroup(weight).AddEmptyRow(filter);
        }

        /// <summary>
        /// Groups are emptied but never removed, so group objects and their view settings survive a
        /// reload.
        /// </summary>
        public void ReloadRules()
        {
            AddQuickBlockerItems();

            if (_client == null)
                return;

            foreach (var group in RuleGroups)
            {
                group.Rows.Clear();
            }

            try
            {
                // Rules whose direction is not In are added one by one before any group enters
                // batch mode.
                foreach(var rule in _client.Rules.OfType<FwRuleVM>().Where(x => x.Dir != RuleDir.In))
                {
                    AddRule(rule);
                }
                foreach (var group in RuleGroups)
                {
                    group.BeginBatchAdd();
                }
                // Inbound rules are added while the groups are in batch mode.
                foreach (var rule in _client.Rules.OfType<FwRuleVM>().Where(x => x.Dir == RuleDir.In))
                {
                    AddRule(rule);
                }
            }
            finally
            {
                // EndBatchAdd runs even when adding a rule throws, so no group is left in batch
                // mode.
                foreach (var group in RuleGroups)
                {
                    group.EndBatchAdd();
                }
            }

            // Runs after the rows are rebuilt, because the rows were cleared above.
            AddDefaultFilters();
        }

        /// <summary>
        /// Marks a persistent row for each of three filters identified by fixed ids; an id with no
        /// filter in the client is skipped.
        /// </summary>
        void AddDefaultFilters()
        {
            AddDefaultFilter("{c053e57e-d554-49cb-ac70-e0ce95302faa}");
            AddDefaultFilter("{2bc7c021-b058-45dc-b22f-73d8e10e3fef}");
            AddDefaultFilter("{cbe59154-31dc-4cfb-a12c-7fffb87ff400}");
        }
        void AddDefaultFilter(string fltId)
        {
            var flt = _client.Filters.FirstOrDefault(x => x.Model.Id == fltId);
            if (flt != null)
            {
                var group = GetRuleGroup(flt.Model.EffectiveWeight);
                // Reuses an existing non-single-cell row for this filter if one exists, rather
                // than adding a duplicate.
                var row = group.Rows.FirstOrDefault((RuleTableRow x) => !x.IsSingleCell && x.Node == flt);
                if (row != null)
                {
                    row.IsPersistent = true;
                    return;
                }
                row = group.AddEmptyRow(flt);
                row.IsPersistent = true;
            }
        }


        void AddRule(FwRuleVM rule)
        {
            // The target group is chosen by the rule's effective weight and created if missing.
            GetRuleGroup(rule.EffectiveWeight).AddRule(rule);

            OnRuleAdded(rule);
        }

        /// <summary>
        /// Stops at the first group that reports a removal, so at most one group loses the rule and
        /// OnRuleRemoved runs at most once.
        /// </summary>
        bool RemoveRule(FwRuleVM rule, bool persitRow = false)
        {
            foreach (var group in RuleGroups)
            {
                if (group.RemoveRule(rule, persitRow))
                {
                    OnRuleRemoved(rule);
                    return true;
                }
            }
            return false;
        }

        void UpdateRule(FwRuleVM ruleOld, FwRuleVM ruleNew)
        {
            // Passes true for persitRow, then re-adds the new rule by its own effective weight,
            // which may place it in a different group.
            RemoveRule(ruleOld, true);
            AddRule(ruleNew);
            SetSortyByToNone();
        }

        void OnRuleAdded(FwRuleVM rule)
        {
            // Only an enabled, simple, outbound block rule at the maximum rule weight counts as a
            // quick block.
            if (IsZoneBlock(rule) && rule.IsEnabled && rule.IsSimple && rule.Weight == NetLimiter.Service.Rule.MaxRuleWeight)
            {
                var quickBlockerItem = QuickBlockerItems.FirstOrDefault(x => x.Filter == rule.Filter);
                if(quickBlockerItem == null)
                {
                    quickBlockerItem = new QuickBlockerItem(rule.Filter);
                }

                quickBlockerItem.AddRule(rule);
            }
            SetSortyByToNone();
        }

        /// <summary>
        /// Matches by model id, not by view model instance, and stops after the first item that
        /// held the rule.
        /// </summary>
        void OnRuleRemoved(FwRuleVM rule)
        {
            foreach (var bit in QuickBlockerItems)
            {
                var modelRule = bit.Rules.FirstOrDefault(x => x.Model.Id == rule.Model.Id);
                if (modelRule != null)
                {
                    bit.RemoveRule(modelRule);
                    break;
                }
            }
            SetSortyByToNone();
        }

        /// <summary>
        /// Outbound block rules are the ones treated as zone blocks here.
        /// </summary>
        bool IsZoneBlock(FwRuleVM rule)
            => rule.Action == FwAction.Block && rule.Dir == RuleDir.Out;

        /// <summary>
        /// While the data filter is inactive, every row is shown. While it is active, a row is
        /// shown if either cell's rule matches, so a row with no rules is hidden.
        /// </summary>
        bool RowFilter(object value)
        {
            if (value is RuleTableRow row && DataFilter.IsActive)
            {
                if (row.Cell1.Rule != null)
                {
                    if (DataFilter.IsMatch(row.Cell1.Rule))
                        return true;
                }
                if (row.Cell2.Rule != null)
                {
                    if (DataFilter.IsMatch(row.Cell2.Rule))
                        return true;
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Refreshes immediately, unlike sort changes, which go through RefreshRowsAsync.
        /// </summary>
        private void DataFilter_Changed(object sender, EventArgs e)
        {
            foreach (var group in RuleGroups)
            {
                (CollectionViewSource.GetDefaultView(group.Rows) as ListCollectionView).Refresh();
            }
        }

        private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed filters lose their rules first, then each group removes the filter's rows.
            if (e.OldItems != null)
            {
                foreach (var flt in e.OldItems.OfType<FilterVM>())
                {
                    foreach (var rule in flt.Rules.OfType<FwRuleVM>())
                    {
                        RemoveRule(rule);
                    }
                    foreach(var group in RuleGroups)
                    {
                        group.RemoveFilter(flt);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var flt in e.NewItems.OfType<FilterVM>())
                {
                    // Each new filter is offered to existing rows until one accepts it through
                    // UpdateFilter; the filter's rules are added after that.
                    foreach (var row in RuleGroups.SelectMany(x => x.Rows))
                    {
                        if(row.UpdateFilter(flt))
                        {
                            break;
                        }
                    }
                    foreach (var rule in flt.Rules.OfType<FwRuleVM>())
                    {
                        AddRule(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Changes after a Created or Updated sort switch the sort to None, so later comparisons
        /// return 0 and the current row order is kept. The switch sets the sorter directly, which
        /// skips the refresh that the SortBy setter would run.
        /// </summary>
        void SetSortyByToNone()
        {
            if (SortBy != BlockerSortBy.Name)
            {
                _rowSorter.SortBy = BlockerSortBy.None;
                OnPropertyChanged(nameof(SortBy));
            }
        }
    }

    class GroupSorter : IComparer
    {
        /// <summary>
        /// Sorts by ascending weight, for example 0, 1, 3, 10; any pair that is not two groups
        /// compares equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is RuleGroup gx && y is RuleGroup gy)
            {
                return gx.Weight.CompareTo(gy.Weight);
            }
            return 0;
        }
    }

    /// <summary>
    /// One toggle per filter; it counts as blocked while it holds at least one rule.
    /// </summary>
    public class QuickBlockerItem : INotifyPropertyChanged
    {
        public FilterVM Filter { get; protected set; }
        public IEnumerable<FwRuleVM> Rules => _rules.AsReadOnly();
        public bool IsBlocked
        {
            get => _rules != null && _rules.Any();
            // The assigned value is not read: the setter removes all held rules when there are
            // any, and otherwise adds an outbound block rule at maximum weight to the filter, the
            // same shape that OnRuleAdded checks for.
            set
            {
                try
                {
                    if (_rules.Any())
                    {
                        // Loops over a snapshot, so changes to _rules during a removal do not
                        // break the loop.
                        foreach (var rule in _rules.ToList())
                        {
                            Filter.Client.Model.RemoveRule(rule.Model);
                        }
                    }
                    else
                    {
                        var nrule = new FwRule(RuleDir.Out, FwAction.Block) { Weight = FwRule.MaxRuleWeight };
                        Filter.Client.Model.AddRule(Filter.Model.Id, nrule);
                    }

                    OnPropertyChanged(nameof(IsBlocked));
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(null, ex);
                }
            }
        }

        public List<FwRuleVM> _rules = new List<FwRuleVM>();

        public QuickBlockerItem(FilterVM filter)
        {
            Filter = filter;
        }

        /// <summary>
        /// IsBlocked is raised only on the change from no rules to one rule.
        /// </summary>
        public void AddRule(FwRuleVM rule)
        {
            bool hasRules = _rules.Any();
            _rules.Add(rule);
            if (!hasRules)
            {
                OnPropertyChanged(nameof(IsBlocked));
            }
        }
        /// <summary>
        /// Matches by model id, and raises IsBlocked only when the last rule leaves.
        /// </summary>
        public void RemoveRule(FwRuleVM rule)
        {
            var qbr = _rules.Where(x => x.Model.Id == rule.Model.Id).FirstOrDefault();
            if (qbr != null)
            {
                if (_rules.Remove(qbr))
                {
                    if (!_rules.Any())
                    {
                        OnPropertyChanged(nameof(IsBlocked));
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Binding helper: values pass through unchanged, and on the way back a table row becomes its
    /// Node.
    /// </summary>
    public class RowToNodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is RuleTableRow row)
                return row.Node;
            return value;
        }
    }

    /// <summary>
    /// A group holds rows for one non-negative weight; the constructor throws on a negative weight.
    /// </summary>
    public class RuleGroup : RuleTableStore
    {
        public int Weight { get; protected set; }

        public bool IsOpened
        {
            get => _isOpened;
            set => SetProperty(ref _isOpened, value);
        }
        /// <summary>
        /// New groups start expanded.
        /// </summary>
        bool _isOpened = true;

        public RuleGroup(int weight)
        {
            if (weight < 0)
                throw new ArgumentException();
            Weight = weight;
            Rows.CollectionChanged += Rows_CollectionChanged;
        }

        /// <summary>
        /// Stamps each added row with this group's weight as its TargetWeight.
        /// </summary>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RuleTableRow row in e.NewItems.OfType<RuleTableRow>())
                {
                    row.TargetWeight = Weight;
                }
            }
        }
    }

    /// <summary>
    /// SortDirecion is 1 for ascending and -1 for descending; each comparison result is multiplied
    /// by it.
    /// </summary>
    public class RowSorter : IComparer
    {
        public BlockerSortBy SortBy { get; set; }
        public int SortDirecion { get; set; } = 1;

        public RowSorter(BlockerSortBy sortBy)
        {
            SortBy = sortBy;
        }

        public int Compare(object x, object y)
        {
            if (x is RuleTableRow rx && y is RuleTableRow ry)
            {
                if(SortBy == BlockerSortBy.Name)
                {
                    // Name order applies only when both rows' nodes are FilterVM; any other pair
                    // compares equal.
                    if(rx.Node is FilterVM fx && ry.Node is FilterVM fy)
                    {
                        return fx.FullName.CompareTo(fy.FullName) * SortDirecion;
                    }
                }
                else if (SortBy == BlockerSortBy.Created)
                {
                    // A row's time is the later of its two cells' rule times, with a missing rule
                    // counting as 0. For example, cells at 100 and none give 100; compared with
                    // 250 this yields -1, or 1 when descending.
                    long cx = Math.Max(rx.Cell1?.Rule?.Model.CreatedTime.Ticks ?? 0, rx.Cell2?.Rule?.Model.CreatedTime.Ticks ?? 0);
                    long cy = Math.Max(ry.Cell1?.Rule?.Model.CreatedTime.Ticks ?? 0, ry.Cell2?.Rule?.Model.CreatedTime.Ticks ?? 0);
                    return cx.CompareTo(cy) * SortDirecion;
                }
                else if (SortBy == BlockerSortBy.Updated)
                {
                    long ux = Math.Max(rx.Cell1?.Rule?.Model.UpdatedTime.Ticks ?? 0, rx.Cell2?.Rule?.Model.UpdatedTime.Ticks ?? 0);
                    long uy = Math.Max(ry.Cell1?.Rule?.Model.UpdatedTime.Ticks ?? 0, ry.Cell2?.Rule?.Model.UpdatedTime.Ticks ?? 0);
                    return ux.CompareTo(uy) * SortDirecion;
                }
            }
            // None and unmatched cases return 0, which leaves the order to the view.
            return 0;
        }
    }

    class SortByOption
    {
        public BlockerSortBy Value { get; set; }
        public string Name { get; set; }

        public SortByOption(BlockerSortBy value)
        {
            Value = value;
            // The display name is a resource looked up as "BlockerSortBy_" plus the enum member
            // name, such as "BlockerSortBy_Created".
            Name = LangExtension.GetString("BlockerSortBy_" + Enum.GetName(typeof(BlockerSortBy), value));
        }
    }

    public class WeightToTitleConverter : IValueConverter
    {
        /// <summary>
        /// The maximum rule weight gets its own title. Other weights fill the "{weight}"
        /// placeholder, so weight 2 puts "2" in its place. Non-integer values give null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int weight)
            {
                if (weight == Rule.MaxRuleWeight)
                    return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("BlockerWeightTitleMax");
                return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("BlockerWeightTitle").Replace("{weight}", weight.ToString());
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
