using System.ComponentModel;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// The row of one client's top node; it always sits at the top level of the tree and starts
    /// expanded. Its totals count from the last reset (the Σ button).
    /// </summary>
    public class TopActivityNode : ActivityNode
    {
        public TopActivityNode(ActivityVM activity, NLTopNodeVM node) : base(activity, node)
        {
            IsExpanded = true;
            // The base passes each change of the node on to this row, and Close ends that.
            PropertyChanged += TopNode_PropertyChanged;
        }

        public NLTopNodeVM TopNode => (NLTopNodeVM)Node;

        public override string TotalIn => ConvertTr(TopNode.ResetTotalIn, _activity.TotalInByteUnitsSettings);
        public override string TotalOut => ConvertTr(TopNode.ResetTotalOut, _activity.TotalOutByteUnitsSettings);

        /// <summary>
        /// A reset changes the reset values but not the totals, so the cells hear of it here.
        /// </summary>
        private void TopNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NLTopNodeVM.ResetTotalIn))
                OnPropertyChanged(nameof(TotalIn));
            else if (e.PropertyName == nameof(NLTopNodeVM.ResetTotalOut))
                OnPropertyChanged(nameof(TotalOut));
        }

        internal override void InitParent()
        {
            Parent = _activity.RootNode;
        }
    }
}
