/*
 * Activity-tree node for a filter node view model. The constructor sets the type order, sets the
 * no-traffic flag when the filter's PerType is zero, and computes the first visibility. InitParent
 * then picks the parent and the indent. A filter node that has a parent but no zone is marked
 * always hidden, and InitVisibility then returns at once and leaves it hidden. A filter under a
 * parent other than the top node is attached to that parent's activity node and ignores
 * collapsing.
 */
using NLClientApp.Core.TreeListView;

namespace NLClientApp.Core.ViewModels
{
    public class FltActivityNode : ActivityNode
    {
        public NLFltNodeVM FltNode => (NLFltNodeVM)Node;
        private bool _alwaysHidden = false;

        public FltActivityNode(ActivityVM activity, NLFltNodeVM node) : base(activity, node)
        {
            _typeOrder = 1;
            _trafficNone = node.Filter?.PerType == 0;
            
            InitVisibility();
        }

        internal override void InitParent()
        {
            var fltNode = (NLFltNodeVM)this.Node;
            TreeListViewNode parent = null;
            if (fltNode.ParentNode != null)
            {
                if (fltNode.Zone == null)
                {
                    _alwaysHidden = true;
                    IsVisible     = false;
                }
                else
                {
                    if (!(fltNode.ParentNode is NLTopNodeVM))
                    {
                        IgnoreCollapsed = true;
                        parent          = _activity.FindNode(fltNode.Loader, fltNode.ParentNode.Id);
                    }
                }
            }

            // A node with no parent is indented 16 and one with a found parent is indented 32.
            _indentSize = (parent == null ? 1 : 2) * 16;
            Parent = parent;

            base.InitParent();
        }

        internal override void InitVisibility()
        {
            if (_alwaysHidden)
                return;
            switch (_activity.VisibilityType)
            {
                case ActivityVisibilityType.All:
                    IsVisible = !IsInHidden;
                    break;
                case ActivityVisibilityType.Online:
                    IsVisible = !IsInHidden;
                    break;
                case ActivityVisibilityType.Offline:
                    // In Offline mode, only a node tied to a non-top parent is shown, and it
                    // copies that parent's visibility; every other node is hidden.
                    IsVisible = IgnoreCollapsed ? Parent.IsVisible : false;
                    break;
                case ActivityVisibilityType.Hidden:
                    IsVisible = IsInHidden;
                    break;
            }
        }

        public override bool IsHidable => true;
        public override string HidableId => FltNode?.Filter?.Model.Id;
    }
}
