/*
 * Keeps a tree of ActivityNode rows fed by ActivityLoader callbacks. Rows are keyed first by
 * loader and then by node id, so equal ids from different loaders never collide. Setting Client
 * stops the old loader, forgets its rows and starts a new one, whose Start reports the existing
 * nodes at once through OnNodeCreated. Changing the compare type or sort direction resorts the
 * rows, a visibility change re-initialises every row, and filter changes or poll progress reapply
 * the filter. Later creations and removals arrive on the thread that started the loader, because
 * the loader posts the service's events there.
 */
using System.Collections.Generic;
using NetLimiter.Service;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.Settings;
using NLClientApp.Core.TreeListView;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The activity tree: one ActivityNode row for each node view model a loader reports, under
    /// the top node of its loader, sorted by CompareType and SortDirection and filtered by
    /// DataFilter. Setting Client starts a loader for that client and drops the rows of the
    /// previous one; the tree also takes the nodes of any other loader it listens to.
    /// </summary>
    public class ActivityVM : TreeListViewVM, IActivityLoaderListener
    {
        /// <summary>
        /// Rows for each loader, then for each node id; a loader's inner dictionary is created when
        /// its first node arrives.
        /// </summary>
        private readonly Dictionary<ActivityLoader, Dictionary<ulong, ActivityNode>> _nodes =
            new Dictionary<ActivityLoader, Dictionary<ulong, ActivityNode>>();

        private NLClientVM _client;
        private ActivityLoader _loader;
        private AppNameType _appNameType;
        private ActivityVisibilityType _visibilityType;
        private NLNodeCompareType _compareType;
        /// <summary>
        /// Starts ascending; CompareType starts at the enum's default value.
        /// </summary>
        private int _sortDirection = 1;

        public ActivityVM()
        {
            DataFilter.SearchString = new SearchStringParser();
            DataFilter.Changed += DataFilter_Changed;
        }

        public ActivityDataFilter DataFilter { get; } = new ActivityDataFilter();

        internal override IEnumerable<FilterMatchFun> FilterMatchFunctions => DataFilter.FilterMatchFunctions;

        public override bool IsFilterActive => DataFilter.IsActive;

        public NLClientVM Client
        {
            get { return _client; }
            set
            {
                if (_client == value)
                    return;

                if (_loader != null)
                {
                    // Stop must run while the loader's rows are still kept. It reports each node
                    // as removed, and OnNodeRemoved finds and closes each row, so removing the
                    // entry afterwards only drops an empty dictionary.
                    _loader.Stop();
                    _nodes.Remove(_loader);
                    _loader = null;
                }

                _client = value;

                if (_client != null)
                {
                    _loader = new ActivityLoader(_client, this);
                    // Set before Start so the loader already holds this naming when its first
                    // nodes are created.
                    _loader.AppNameType = _appNameType;
                    _loader.Start();
                }
            }
        }

        public AppNameType AppNameType
        {
            get { return _appNameType; }
            set
            {
                if (_appNameType == value)
                    return;

                _appNameType = value;
                if (_loader != null)
                    _loader.AppNameType = value;
                // Only a sort by name depends on how application nodes are named, so other compare
                // types keep their order.
                if (_compareType == NLNodeCompareType.Name)
                    Sort();
            }
        }

        public NLNodeCompareType CompareType
        {
            get { return _compareType; }
            set
            {
                if (_compareType == value)
                    return;

                _compareType = value;
                Sort();
            }
        }

        /// <summary>
        /// 1 sorts ascending, -1 descending.
        /// </summary>
        public int SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection == value)
                    return;

                _sortDirection = value;
                Sort();
            }
        }

        public ActivityVisibilityType VisibilityType
        {
            get { return _visibilityType; }
            set
            {
                if (_visibilityType == value)
                    return;

                _visibilityType = value;
                // Covers the rows of every loader the tree listens to, not only the current
                // client's.
                foreach (var nodes in _nodes.Values)
                {
                    foreach (var node in nodes.Values)
                        node.InitVisibility();
                }
            }
        }

        public ByteUnitsSettings RateInByteUnitsSettings { get; set; } = new ByteUnitsSettings { IsRate = true };
        public ByteUnitsSettings RateOutByteUnitsSettings { get; set; } = new ByteUnitsSettings { IsRate = true };
        public ByteUnitsSettings TotalInByteUnitsSettings { get; set; } = new ByteUnitsSettings();
        public ByteUnitsSettings TotalOutByteUnitsSettings { get; set; } = new ByteUnitsSettings();
        public ByteUnitsSettings LimitInByteUnitsSettings { get; set; } = new ByteUnitsSettings { IsRate = true };
        public ByteUnitsSettings LimitOutByteUnitsSettings { get; set; } = new ByteUnitsSettings { IsRate = true };

        /// <summary>
        /// The row of the loader's node with this id, or null.
        /// </summary>
        public ActivityNode FindNode(ActivityLoader loader, ulong id)
        {
            Dictionary<ulong, ActivityNode> nodes;
            ActivityNode node;
            // A null loader returns null without a lookup, since a Dictionary throws on a null
            // key.
            if (loader != null && _nodes.TryGetValue(loader, out nodes) && nodes.TryGetValue(id, out node))
                return node;
            return null;
        }

        public void OnNodeCreated(ActivityLoader loader, NLNodeVM node)
        {
            Dictionary<ulong, ActivityNode> nodes;
            if (!_nodes.TryGetValue(loader, out nodes))
            {
                nodes = new Dictionary<ulong, ActivityNode>();
                _nodes.Add(loader, nodes);
            }

            var activityNode = ActivityNode.Create(this, node);
            // Assigning through the indexer replaces any row already kept under this id, where Add
            // would throw.
            nodes[node.Id] = activityNode;
            activityNode.InitParent();
        }

        public void OnNodeRemoved(ActivityLoader loader, NLNodeVM node)
        {
            Dictionary<ulong, ActivityNode> nodes;
            ActivityNode activityNode;
            // A node this tree does not hold is ignored, for example one whose loader's rows were
            // already dropped.
            if (!_nodes.TryGetValue(loader, out nodes) || !nodes.TryGetValue(node.Id, out activityNode))
                return;

            // The row leaves the lookup first, then is detached from its parent and closed.
            nodes.Remove(node.Id);
            activityNode.Parent = null;
            activityNode.Close();
        }

        /// <summary>
        /// Node values change with every poll, so an active filter is applied again while auto
        /// refresh (Options, Activity) is on; when it is off, only a change of the filter applies it.
        /// </summary>
        public void OnProgressUpdated(ActivityLoader loader, NodeLoaderProgressEventArgs e)
        {
            if (IsFilterActive && GeneralSettings.Default.AutoRefresh)
                ApplyFilter();
        }

        private void DataFilter_Changed(object sender, System.EventArgs e)
        {
            // Runs even when the change leaves the filter inactive, unlike OnProgressUpdated,
            // which applies only an active filter.
            ApplyFilter();
        }
    }
}
