using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// Chooses a template by flow priority. The priority is read from RuleInfo on an ActivityNode's
    /// Node, an NLNodeVM or an ActivityNodeRuleInfoVM, or the item is taken as a FlowPriority
    /// itself. Items without a priority get the base selector's result.
    /// </summary>
    public class PriTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoneTemplate { get; set; }
        public DataTemplate LowTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HighTemplate { get; set; }
        public DataTemplate CriticalTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FlowPriority val;
            if (item is ActivityNode)
                val = (item as ActivityNode).Node.RuleInfo.Priority;
            else if (item is NLNodeVM)
                val = (item as NLNodeVM).RuleInfo.Priority;
            else if (item is ActivityNodeRuleInfoVM)
                val = (item as ActivityNodeRuleInfoVM).RuleInfo.Priority;
            else
            {
                // Null or a value of another type fails to unbox and falls back to the base
                // selector, which returns null.
                try
                {
                    val = (FlowPriority)item;
                }
                catch
                {
                    return base.SelectTemplate(item, container);
                }
            }

            switch (val)
            {
                case FlowPriority.None:
                    return this.NoneTemplate;
                case FlowPriority.Low:
                    return this.LowTemplate;
                case FlowPriority.Normal:
                    return this.NormalTemplate;
                case FlowPriority.High:
                    return this.HighTemplate;
                case FlowPriority.Critical:
                    return this.CriticalTemplate;
                // A value outside the named members, such as one cast from a number, also falls
                // back to the base selector.
                default: 
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
