/*
 * Models a node of a checkable filter tree with a three-state check mark: true, false, or null
 * when its children disagree. Setting a state pushes a definite value down to every descendant.
 * The parent then recomputes its own state from its children, and this repeats up to the root.
 * Each change raises PropertyChanged for IsChecked.
 */
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NLClientApp.Stats
{
    public class StatsFilterTVNode : INotifyPropertyChanged
    {
        #region attributes
        private StatsFilterTVNode _parent;
        private List<StatsFilterTVNode> _children;
        private String _text;
        private String _id;
        private String _toolTip;
        private bool? _checked;
        private bool _expanded;
        private NetLimiter.Service.Filter _filter;
        #endregion

        #region properties
        public String Text
        {
            get { return _text; }
            set { _text = value; }
        }
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public String ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; }
        }
        public List<StatsFilterTVNode> Children
        {
            get { return _children; }
            set { _children = value; }
        }
        public StatsFilterTVNode Parent
        {   
            get { return _parent; }
            // Assigning a non-null parent also registers this node in that parent's Children list.
            set 
            {
                _parent = value;
                if (_parent != null)
                {
                    _parent.AddChild(this);
                }                    
            }
        }
        public NetLimiter.Service.Filter Filter
        {
            get { return _filter; }
            set 
            {
                _filter = value;             
            }
        }
        public bool IsExpanded
        {
            get { return _expanded; }
            set { _expanded = value; }
        }
        public bool? IsChecked
        {
            get 
            { 
                return _checked; 
            }
            set
            {
                SetCheckState(value, true, true);        
            }
        }
        #endregion

        public void SetCheckState(bool? state, bool updChildren, bool updParent)
        {
            // Returning on an unchanged state ends the recursion, so propagation stops at the
            // first node that already holds the value.
            if (_checked == state) 
                return;
            _checked = state;
            // A null state is not pushed down, so an indeterminate node leaves its children's own
            // values alone.
            if (updChildren && _checked.HasValue && Children != null)
            {
                foreach (var child in Children)
                {
                    // Children get updParent false so they do not each recompute this node while
                    // it is being set; this node notifies its parent once, below.
                    child.SetCheckState(_checked, true, false);    
                }
            }
            if (updParent && _parent != null)
            {
                 _parent.VerifyCheckState();   
            }
            RaisePropertyChanged("IsChecked");
        }
        public void VerifyCheckState()
        {
            bool? state = null;
            // If all children are equal, the result is their shared value. Any mismatch gives
            // null, and with no children the state stays null.
            for (int i = 0; i < Children.Count; i++)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // Only upward propagation happens here, so an indeterminate result never overwrites
            // the children it was computed from.
            SetCheckState(state, false, true);        
        }
        public void AddChild(StatsFilterTVNode child)
        {
            // Removing first keeps a child from being listed twice, and moves a re-added child to
            // the end.
            Children.Remove(child);
            Children.Add(child);
        }
        public StatsFilterTVNode(string id,  String text, String toolTip, NetLimiter.Service.Filter filter, StatsFilterTVNode parent)
        {
            Id = id;
            Text = text;
            ToolTip = toolTip;
            // This runs while Children and Parent are still null, so it only stores false. Parent
            // is then set before this node's own list exists, which works because AddChild uses
            // the parent's list.
            IsChecked = false;
            Filter = filter;
            Parent = parent;
            Children = new List<StatsFilterTVNode>();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
