/*
 * Chooses an icon template by item type: a Style gets PathIconTemplate, a UwpIcon gets
 * UwpIconTemplate, and anything else, null included, gets IconTemplate.
 */
using Locktime.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class NodeIconTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PathIconTemplate { get; set; }
        public DataTemplate UwpIconTemplate { get; set; }
        public DataTemplate IconTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Style)
                return PathIconTemplate;
            else if (item is UwpIcon)
                return UwpIconTemplate;
            return IconTemplate;
        }
    }
}
