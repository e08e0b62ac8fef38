/*
 * A ListView that counts how many item containers it creates and prepares, in two public settable
 * counters, and otherwise leaves container handling to the base class.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.CnnLog
{
    public class DebugListView : ListView
    {

        public int GetContainerCount { get; set; }
        public int PrepareContainerCount { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            this.GetContainerCount++;
            return base.GetContainerForItemOverride();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The counter goes up on every preparation, whether or not the comparison is true.
            if(this.PrepareContainerCount++ > 100)
            {
                PrepareContainerCount = PrepareContainerCount;
            }
            base.PrepareContainerForItemOverride(element, item); 
        }

    }
}
