/*
 * Activity-tree node for a connection node view model; its online counter is set to one when the
 * node is built.
 */
namespace NLClientApp.Core.ViewModels
{
    public class CnnActivityNode : ActivityNode
    {
        public NLCnnNodeVM CnnNode => (NLCnnNodeVM)Node;

        public CnnActivityNode(ActivityVM activity, NLCnnNodeVM node) : base(activity, node)
        {
            _onlineCounter = 1;
        }

    }
}
