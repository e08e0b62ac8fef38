namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The row of one client's top node; it always sits at the top level of the tree and starts
    /// expanded.
    /// </summary>
    public class TopActivityNode : ActivityNode
    {
        public TopActivityNode(ActivityVM activity, NLTopNodeVM node) : base(activity, node)
        {
            IsExpanded = true;
        }

        internal override void InitParent()
        {
            Parent = _activity.RootNode;
        }
    }
}
