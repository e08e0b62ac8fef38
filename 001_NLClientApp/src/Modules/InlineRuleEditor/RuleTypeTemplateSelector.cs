/*
 * Picks the editing template for an inline rule wrapper by its runtime type; templates are
 * assigned through the properties, typically from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Modules.InlineRuleEditor
{
    internal class RuleTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LimitRuleTemplate { get; set; }
        public DataTemplate FwRuleTemplate { get; set; }
        public DataTemplate PriRuleTemplate { get; set; }
        public DataTemplate QuotaRuleTemplate { get; set; }
        public DataTemplate IgnoreRuleTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Tests run in a fixed order. An unmatched item falls back to the base selector, which
            // returns null, so WPF applies no template.
            if (item is InlineLimitRuleVM)
                return LimitRuleTemplate;
            else if (item is InlineQuotaRuleVM)
                return QuotaRuleTemplate;
            else if (item is InlineFwRuleVM)
                return FwRuleTemplate;
            else if (item is InlinePriRuleVM)
                return PriRuleTemplate;
            else if (item is InlineIgnoreRuleVM)
                return IgnoreRuleTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
