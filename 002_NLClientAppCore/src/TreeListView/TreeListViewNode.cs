using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace NLClientApp.Core.TreeListView
{
    /// <summary>
    /// A node of the tree shown by a TreeListViewVM. Children are kept sorted by the view model's
    /// comparer, and the view model's Nodes list holds the rows now shown: every node whose
    /// ancestors are expanded (or that ignores a collapsed parent), that is visible, and that
    /// passes the filter itself or has a descendant that does.
    /// Changes to the tree and to Nodes are made on the thread that created the node; a call
    /// from another thread is posted there.
    /// </summary>
    public class TreeListViewNode : ViewModel
    {
        private readonly TreeListViewVM _lv;
        private readonly List<TreeListViewNode> _children = new List<TreeListViewNode>();
        private readonly SynchronizationContext _viewContext;
        private readonly int _viewThreadId;

        private TreeListViewNode _parent;
        private bool _isExpanded = true;
        private bool _isVisible = true;
        private bool _isExpandedVisible;
        private bool _isVisibleComputed;

        /// <summary>
        /// Result of each filter function for this node, or the parent's when the function has
        /// no answer for this node; null while no filter is active.
        /// </summary>
        private bool?[] _filterResults;
        private bool _isFilterMatch = true;
        private bool _hasFilterMatch = true;

        protected TreeListViewNode(TreeListViewVM lv)
        {
            if (lv == null)
                throw new ArgumentNullException(nameof(lv));

            _lv = lv;
            _viewContext = SynchronizationContext.Current;
            _viewThreadId = Environment.CurrentManagedThreadId;
        }

        public TreeListViewNode Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                    return;

                if (value != null)
                {
                    value.AddChild(this);
                }
                else
                {
                    var oldParent = _parent;
                    oldParent.RemoveChild(this);
                    OnParentChanged(oldParent);
                }
            }
        }

        public IReadOnlyList<TreeListViewNode> Children => _children;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (SetProperty(ref _isExpanded, value))
                    UpdateView();
            }
        }

        /// <summary>
        /// The node's own visibility; a hidden node hides its whole subtree.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (SetProperty(ref _isVisible, value))
                    UpdateView();
            }
        }

        /// <summary>
        /// Shown whenever its parent is shown, even when the parent is collapsed.
        /// </summary>
        public bool IgnoreCollapsed { get; set; }

        /// <summary>
        /// The node is shown and expanded, so its children are shown.
        /// </summary>
        public bool IsExpandedVisible
        {
            get { return _isExpandedVisible; }
            protected set { SetProperty(ref _isExpandedVisible, value); }
        }

        /// <summary>
        /// The node is one of the rows in the view model's Nodes.
        /// </summary>
        public bool IsVisibleComputed
        {
            get { return _isVisibleComputed; }
            protected set { SetProperty(ref _isVisibleComputed, value); }
        }

        public virtual int CompareTo(TreeListViewNode otherNode)
        {
            return 0;
        }

        public virtual void OnParentChanged(TreeListViewNode oldParent)
        {
        }

        /// <summary>
        /// Moves the node under this one, at its sorted place.
        /// </summary>
        public virtual void AddChild(TreeListViewNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (node._parent == this)
                return;

            var oldParent = node._parent;
            if (oldParent != null)
                oldParent.RemoveChild(node);

            node._parent = this;
            _children.Insert(GetSortedIndex(node), node);
            node.OnParentChanged(oldParent);

            node.ApplyFilter();
            UpdateView();
        }

        public virtual void RemoveChild(TreeListViewNode node)
        {
            if (node == null || node._parent != this)
                return;

            _children.Remove(node);
            node._parent = null;
            UpdateView();
        }

        /// <summary>
        /// Number of ancestors below the root: 0 for a node at the top level.
        /// </summary>
        public int GetParentCount()
        {
            int count = 0;
            for (var p = _parent; p != null && p._parent != null; p = p._parent)
                count++;
            return count;
        }

        /// <summary>
        /// Collapses every node below this one.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var child in _children)
                child.CollapseSubtree();
            UpdateView();
        }

        /// <summary>
        /// Moves the node among its siblings after its sort value changed.
        /// </summary>
        public void BubbleUpOrDown()
        {
            if (PostToViewThread(BubbleUpOrDown))
                return;

            var parent = _parent;
            if (parent == null)
                return;

            var list = parent._children;
            int ix = list.IndexOf(this);
            int startIx = ix;

            while (ix > 0 && _lv.Compare(list[ix - 1], this) > 0)
            {
                list[ix] = list[ix - 1];
                list[ix - 1] = this;
                ix--;
            }
            while (ix < list.Count - 1 && _lv.Compare(this, list[ix + 1]) > 0)
            {
                list[ix] = list[ix + 1];
                list[ix + 1] = this;
                ix++;
            }

            if (ix != startIx)
                UpdateView();
        }

        /// <summary>
        /// Sorts the children of this node and of all nodes below it.
        /// </summary>
        public void Sort()
        {
            if (PostToViewThread(Sort))
                return;

            SortSubtree();
            UpdateView();
        }

        /// <summary>
        /// Runs the view model's filter functions on this node and the nodes below it. A function
        /// that answers null for a node leaves the node with its parent's answer; a node passes
        /// when every answer is true. Call UpdateView to show the result.
        /// </summary>
        public void ApplyFilter()
        {
            var funs = _lv.IsFilterActive ? _lv.FilterMatchFunctions.ToList() : null;
            ApplyFilter(funs);
        }

        /// <summary>
        /// Brings the view model's Nodes in line with the tree this node belongs to.
        /// </summary>
        public void UpdateView()
        {
            if (PostToViewThread(UpdateView))
                return;

            var root = _lv.RootNode;
            if (root == null)
                return;

            // A node that is not (yet) in the tree of the view model has no rows.
            var top = this;
            while (top._parent != null)
                top = top._parent;
            if (top != root)
                return;

            root.UpdateHasFilterMatch();
            var rows = new List<TreeListViewNode>();
            root.UpdateChildrenVisibility(rows);
            SyncRows(_lv.Nodes, rows);
        }

        private void ApplyFilter(List<FilterMatchFun> funs)
        {
            if (funs == null || funs.Count == 0)
            {
                _filterResults = null;
                _isFilterMatch = true;
            }
            else
            {
                var parentResults = _parent?._filterResults;
                var results = new bool?[funs.Count];
                bool isMatch = true;
                for (int i = 0; i < funs.Count; i++)
                {
                    results[i] = funs[i](this);
                    if (results[i] == null && parentResults != null && i < parentResults.Length)
                        results[i] = parentResults[i];
                    if (results[i] != true)
                        isMatch = false;
                }
                _filterResults = results;
                _isFilterMatch = isMatch;
            }

            foreach (var child in _children)
                child.ApplyFilter(funs);
        }

        private void UpdateHasFilterMatch()
        {
            bool childMatch = false;
            foreach (var child in _children)
            {
                child.UpdateHasFilterMatch();
                if (child._isVisible && child._hasFilterMatch)
                    childMatch = true;
            }
            _hasFilterMatch = _isFilterMatch || childMatch;
        }

        private void UpdateChildrenVisibility(List<TreeListViewNode> rows)
        {
            foreach (var child in _children)
            {
                child.IsVisibleComputed = child._isVisible && child._hasFilterMatch
                    && (IsExpandedVisible || (child.IgnoreCollapsed && IsVisibleComputed));
                child.IsExpandedVisible = child.IsVisibleComputed && child._isExpanded;

                if (child.IsVisibleComputed)
                    rows.Add(child);

                child.UpdateChildrenVisibility(rows);
            }
        }

        /// <summary>
        /// Changes the shown list into rows with as few removes, moves and inserts as it takes.
        /// </summary>
        private static void SyncRows(ObservableCollection<TreeListViewNode> nodes, List<TreeListViewNode> rows)
        {
            var wanted = new HashSet<TreeListViewNode>(rows);
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(nodes[i]))
                    nodes.RemoveAt(i);
            }

            for (int i = 0; i < rows.Count; i++)
            {
                if (i < nodes.Count && nodes[i] == rows[i])
                    continue;

                int found = -1;
                for (int j = i + 1; j < nodes.Count; j++)
                {
                    if (nodes[j] == rows[i])
                    {
                        found = j;
                        break;
                    }
                }

                if (found < 0)
                    nodes.Insert(i, rows[i]);
                else
                    nodes.Move(found, i);
            }
        }

        private void CollapseSubtree()
        {
            if (_isExpanded)
            {
                _isExpanded = false;
                OnPropertyChanged(nameof(IsExpanded));
            }
            foreach (var child in _children)
                child.CollapseSubtree();
        }

        private void SortSubtree()
        {
            _children.Sort(_lv);
            foreach (var child in _children)
                child.SortSubtree();
        }

        /// <summary>
        /// Index of the first child that sorts after the node.
        /// </summary>
        private int GetSortedIndex(TreeListViewNode node)
        {
            int lo = 0;
            int hi = _children.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (_lv.Compare(_children[mid], node) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// True when the call was posted to the thread that owns the view.
        /// </summary>
        private bool PostToViewThread(Action action)
        {
            if (_viewContext == null || Environment.CurrentManagedThreadId == _viewThreadId)
                return false;

            _viewContext.Post(_ => action(), null);
            return true;
        }
    }
}
