/*
 * Activity-tree node for a package filter node. It is identified by the first non-null SID among
 * the app ids matched by its filter's FFAppIdEqual functions. The constructor sets a single
 * 16-unit indent, starts the node collapsed and computes visibility from the activity's mode. That
 * mode combines the online state with the hidden state.
 */
using System.Linq;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    public class PackageActivityNode : ActivityNode
    {
        public NLFltNodeVM FltNode  => (NLFltNodeVM)Node;

        /// <summary>
        /// The package SID, from the app ids the package filter matches.
        /// </summary>
        public Sid Sid => FltNode.Filter?.Model.Functions.OfType<FFAppIdEqual>().SelectMany(x => x.Values).Select(x => x.Sid).FirstOrDefault(x => x != null);

        public PackageActivityNode(ActivityVM activity, NLFltNodeVM node) : base(activity, node)
        {
            _indentSize = 16;
            IsExpanded = false;
            
            InitVisibility();
        }

        internal override void InitVisibility()
        {
            switch (_activity.VisibilityType)
            {
                case ActivityVisibilityType.All:
                    IsVisible = !IsInHidden;
                    break;
                case ActivityVisibilityType.Online:
                    IsVisible = IsOnline && !IsInHidden;
                    break;
                case ActivityVisibilityType.Offline:
                    IsVisible = !IsOnline && !IsInHidden;
                    break;
                case ActivityVisibilityType.Hidden:
                    // In Hidden mode the package row also shows when any child is hidden, so
                    // hidden apps stay reachable under it. Every child must be an AppActivityNode,
                    // or the cast throws.
                    IsVisible = IsInHidden || Children.Cast<AppActivityNode>().Any(x => x.IsInHidden == true);
                    break;
                default:
                    // Any mode not listed above shows the node.
                    IsVisible = true;
                    break;
            }
        }

        public override bool IsHidable => true;
        /// <summary>
        /// Relies on Sid being non-null, and uses its string form as the hidable id.
        /// </summary>
        public override string HidableId => Sid.ToString();
    }
}
