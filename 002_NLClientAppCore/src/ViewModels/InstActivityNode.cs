/*
 * Activity-tree node for an instance node view model, built collapsed with IsExpanded set to
 * false.
 */
namespace NLClientApp.Core.ViewModels
{
    public class InstActivityNode : ActivityNode
    {
        public NLInstNodeVM InstNode => (NLInstNodeVM)Node;
        public InstActivityNode(ActivityVM activity, NLInstNodeVM node) : base(activity, node)
        {
            IsExpanded = false;
        }
    }
}
