/*
 * Picks one of two templates from a truth value. A plain bool, a RuleVM's IsEnabled flag or a
 * NetworkVM's IsActive flag selects FalseTemplate when false and TrueTemplate otherwise, and any
 * other item falls through to the base selector.
 */
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class BoolTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TrueTemplate { get; set; }
        public DataTemplate FalseTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is bool)
                return ((bool)item == false) ? FalseTemplate : TrueTemplate;
            if (item is RuleVM rvm)
                return (!rvm.IsEnabled) ? FalseTemplate : TrueTemplate;
            if (item is NetworkVM nvm)
                return (!nvm.IsActive) ? FalseTemplate : TrueTemplate;

            return base.SelectTemplate(item, container);
        }
    }
}
