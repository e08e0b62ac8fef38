/*
 * Tree-list rows for an activity view; each wraps an NLNodeVM and formats its traffic figures with
 * the owning ActivityVM's byte-unit settings. Create picks the row subclass from the node's
 * runtime type. The constructor subscribes to the node's PropertyChanged, so Close must be called
 * to unsubscribe when a row is dropped. Node changes re-sort the row when the activity's sort is
 * automatic and are forwarded as the row's own change notifications. Online counts and indents
 * propagate through the parent chain as children are added, removed or moved.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using NLClientApp.Core.TreeListView;
using NLClientApp.Core.Settings;
using System.Windows;

namespace NLClientApp.Core.ViewModels
{
    public class ActivityNode : NLClientApp.Core.TreeListView.TreeListViewNode
    {
        /// <summary>
        /// Indent width per tree level; for example, a row at depth 3 is indented 48.
        /// </summary>
        public const double IndentUnitSize = 16.0; // width


        protected NLNodeVM _node;
        protected ActivityVM _activity;
        protected double _indentSize;
        /// <summary>
        /// Higher values sort earlier; see CompareTo.
        /// </summary>
        protected int _typeOrder;

        protected ActivityNodeRuleInfoVM _ruleInfo;

        protected string _name;
        /// <summary>
        /// Cached hidden state; null means it has not yet been read from GeneralSettings.
        /// </summary>
        private bool? _isInHidden;
        
        /// <summary>
        /// When true, ConvertTr shows "---" instead of any figure.
        /// </summary>
        protected bool _trafficNone;


        /// <summary>
        /// Online contributions from this row and its descendants; IsOnline holds while this is
        /// above zero.
        /// </summary>
        protected int _onlineCounter;







        public ActivityVM Activity { get { return this._activity; } }

        public NLNodeVM Node { get { return this._node; } }

        public double IndentSize { get { return this._indentSize; } }
        public int TypeOrder { get { return this._typeOrder; } }

        /// <summary>
        /// Each figure is formatted with its own unit settings from the activity, so in and out
        /// columns can use different units.
        /// </summary>
        public virtual string TotalIn { get { return ConvertTr(this.Node.TotalIn, this._activity.TotalInByteUnitsSettings); } }
        public virtual string TotalOut { get { return ConvertTr(this.Node.TotalOut, this._activity.TotalOutByteUnitsSettings); } }
        public string RateIn { get { return ConvertTr(this.Node.RateIn, this._activity.RateInByteUnitsSettings); } }
        public string RateOut { get { return ConvertTr(this.Node.RateOut, this._activity.RateOutByteUnitsSettings); } }



        public bool IsTotalInTimeout { get { return this.Node.IsTotalInTimeout; } }
        public bool IsTotalOutTimeout { get { return this.Node.IsTotalOutTimeout; } }




        public object Icon { get { return this.Node.Icon; } }
        public UInt64 Id { get { return this.Node.Id; } }
        public UInt64 ParentId { get { return this.Node.ParentId; } }
        public bool IsClosed { get { return this.Node.IsClosed; } }

        public bool IsOnline { get { return this._onlineCounter > 0; } }

        public ActivityNodeRuleInfoVM RuleInfo {
            get { return _ruleInfo; }
            set {
                if (_ruleInfo != value)
                {
                    _ruleInfo = value;
                    OnPropertyChanged(nameof(RuleInfo));
                }
            }
        }
        public string Name => Node.Name;

        public virtual bool IsHidable => false;
        public virtual string HidableId => null;

        /// <summary>
        /// Rows that are not hidable always report false. The first read loads the state from
        /// GeneralSettings by HidableId and caches it. Setting a different value stores it, adds or
        /// removes the path in GeneralSettings, and recomputes visibility.
        /// </summary>
        public virtual bool IsInHidden {
            get {
                if (!IsHidable)
                    return false;

                if (_isInHidden == null)
                    _isInHidden = GeneralSettings.Default.IsPathInHidden(HidableId);

                return _isInHidden.Value;
            }

            set {
                if (_isInHidden != value)
                {
                    _isInHidden = value;

                    if (value)
                        GeneralSettings.Default.AddPathToHidden(HidableId);
                    else
                        GeneralSettings.Default.RemovePathFromHidden(HidableId);

                    InitVisibility();
                }
            }
        }


        

        /// <summary>
        /// A filter node whose model is a PackageFilter becomes a package row, and any other filter
        /// becomes a plain filter row. A node of any type not listed throws.
        /// </summary>
        public static ActivityNode Create(ActivityVM activity, NLNodeVM node)
        {
            
            switch (node)
            {
                case NLTopNodeVM top:
                    return new TopActivityNode(activity, top);

                case NLAppNodeVM nln:
                    return new AppActivityNode(activity, nln);

                case NLInstNodeVM instn:
                    return new InstActivityNode(activity, instn);

                case NLCnnNodeVM cnnn:
                    return new CnnActivityNode(activity, cnnn);

                case NLFltNodeVM flt:
                    if (flt.Filter != null && flt.Filter.Model is NetLimiter.Service.PackageFilter)
                        return new PackageActivityNode(activity, flt);
                    else
                        return new FltActivityNode(activity, flt);

                default:
                    throw new Exception("Unkown node type");
            }
        }







        /// <summary>
        /// Rejects a null node and creates the initial rule info before subscribing. The
        /// subscription keeps this row referenced from the node until Close removes it.
        /// </summary>
        protected ActivityNode(ActivityVM activity, NLNodeVM node) : base(activity)
        {
            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            this._node = node;

            this._activity = activity;
            
            this._ruleInfo = new ActivityNodeRuleInfoVM(this);

            
            this.Node.PropertyChanged += Node_PropertyChanged;
        }

        ~ActivityNode()
        {

        }

        /// <summary>
        /// Shared by all rows; CompareTo overwrites its two settings from the row's activity before
        /// every comparison.
        /// </summary>
        private static NLNodeCompareContext _cmpCtx = new NLNodeCompareContext();



        public string ConvertTr(double value, ByteUnitsSettings settings)
        {
            if (_trafficNone)
                return "---";
            
            return Convert(value, settings);
        }

        /// <summary>
        /// Without settings, the number's default ToString is used; for example, 1536 stays "1536".
        /// </summary>
        public string Convert(double value, ByteUnitsSettings settings)
        {
            if (settings != null)
                return settings.Convert(value);
            else
                return value.ToString();
        }


        /// <summary>
        /// Must pair with the subscription made in the constructor.
        /// </summary>
        public void Close()
        {
            this.Node.PropertyChanged -= Node_PropertyChanged;
        }

        /// <summary>
        /// Re-sorts first. When the node signals a rule-info change, detected by reference to the
        /// shared args instance, the rule info object is replaced. Then the same event args are
        /// forwarded to this row's listeners.
        /// </summary>
        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (NLNodeVM.IsAutosorted(this.Activity.CompareType))
                this.BubbleUpOrDown();

            if(e == NLNodeVM.RuleInfoChangeArgs)
                _ruleInfo = new ActivityNodeRuleInfoVM(this); // Create new, because - imediately triggers prop binding in UI

            OnPropertyChanged(e);
        }

        /// <summary>
        /// Depth-first search of this row and its ActivityNode descendants; returns the first row
        /// whose node id matches, or null.
        /// </summary>
        public ActivityNode FindNode(ulong id)
        {
            if (this._node.Id == id)
                return this;

            foreach (var child in Children.OfType<ActivityNode>())
            {
                var ret = child.FindNode(id);
                if (ret != null)
                    return ret;
            }

            return null;
        }


        /// <summary>
        /// Type order is compared negated, so TypeOrder 2 sorts before 1 regardless of direction.
        /// Equal types fall back to NLNodeVM.Compare using the activity's name and compare types.
        /// That result is multiplied by SortDirection, so a negative direction reverses only this
        /// second stage. Comparing with a row that is not an ActivityNode throws.
        /// </summary>
        public override int CompareTo(TreeListViewNode otherNode)
        {
            var otherAzn = otherNode as ActivityNode;
            if (otherAzn == null)
                throw new ArgumentException("Can't compare ActivityNode to " + otherNode.GetType().Name);


            var ret = -1 * this.TypeOrder.CompareTo(otherAzn.TypeOrder);
            if (ret != 0)
                return ret;

            _cmpCtx.AppNameType = this.Activity.AppNameType;
            _cmpCtx.CompareType = this.Activity.CompareType;

            ret = NLNodeVM.Compare(this.Node, otherAzn.Node, _cmpCtx);
            ret *= this.Activity.SortDirection;
            return ret;
        }



        /// <summary>
        /// Subclasses recompute their visibility here; it is called after hidden or online state
        /// changes.
        /// </summary>
        internal virtual void InitVisibility()
        {
            // does nothing - override
        }






        /// <summary>
        /// An existing parent is kept. Otherwise the node's parent is looked up by loader and
        /// ParentId, then the top row with the same loader under the root is tried. If both fail,
        /// the root itself becomes the parent.
        /// </summary>
        internal virtual void InitParent()
        {
            if (this.Parent == null)
                this.Parent = this._activity.FindNode(this.Node.Loader, this.Node.ParentId);

            if (this.Parent == null)
                this.Parent = _activity.RootNode.Children.OfType<TopActivityNode>().Where(x => x.Node.Loader == this.Node.Loader).FirstOrDefault();

            if (this.Parent == null)
                this.Parent = _activity.RootNode;
        }

        
        


        
        /// <summary>
        /// Adds the delta here and recursively to every ActivityNode ancestor. Each row refreshes
        /// visibility and raises IsOnline only when it crosses between zero and positive, for
        /// example from 0 to 1 or from 1 to 0. A zero delta does nothing.
        /// </summary>
        protected void UpdateOnlineCounter(int add)
        {
            if (add == 0)
                return;

            var prevOnline = this.IsOnline;
            _onlineCounter += add;

            if (this.IsOnline != prevOnline)
            {
                this.InitVisibility();
                this.OnPropertyChanged(nameof(IsOnline));
            }

            var parent = Parent as ActivityNode;
            if (parent != null)
                parent.UpdateOnlineCounter(add);
        }

        

        








        #region Indent

        public override void OnParentChanged(TreeListViewNode oldParent)
        {
            InitIndent();
        }

        /// <summary>
        /// Depth comes from GetParentCount unless it is given. Children get depth plus one
        /// recursively, so the whole subtree is re-indented after a move.
        /// </summary>
        protected void InitIndent(int indent = -1)
        {
            if (indent == -1)
                indent = this.GetParentCount();

            this._indentSize = ActivityNode.IndentUnitSize * (double)indent;

            foreach (var child in Children.OfType<ActivityNode>())
            {
                child.InitIndent(indent + 1);
            }
        }

        
        #endregion




        /// <summary>
        /// After attaching, the child's online count is added to this row and its ancestors,
        /// keeping every count equal to the sum below it; RemoveChild subtracts it the same way.
        /// </summary>
        public override void AddChild(TreeListViewNode node)
        {
            base.AddChild(node);
            if (node is ActivityNode azn)
                UpdateOnlineCounter(azn._onlineCounter);
        }

        public override void RemoveChild(TreeListViewNode node)
        {
            base.RemoveChild(node);
            if (node is ActivityNode azn)
                UpdateOnlineCounter(-azn._onlineCounter);
        }
    }
}
