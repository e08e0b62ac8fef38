/*
 * Chooses a template for a filter value view model: path values get AppPathTemplate and app id
 * values get AppIdTemplate. Anything else, or a match whose template was never set, gets
 * DefaultTemplate.
 */
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class FFValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AppPathTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate AppIdTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate resTemplate = null;
            if (item is FilterValPathVM pathFvm)
                resTemplate = AppPathTemplate;
            else if (item is FilterValAppIdVM idfvm)
                resTemplate = AppIdTemplate;
            if (resTemplate != null)
                return resTemplate;

            return DefaultTemplate;

        }

    }
}
