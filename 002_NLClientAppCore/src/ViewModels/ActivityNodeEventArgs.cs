/*
 * Event data naming the NLNodeVM involved in an activity-node event; the node may be null.
 */
using System;

namespace NLClientApp.Core.ViewModels
{
    public class ActivityNodeEventArgs : EventArgs
    {
        public NLNodeVM Node { get; set; }

        public ActivityNodeEventArgs(NLNodeVM node = null)
        {
            this.Node = node;
        }
    }
}
