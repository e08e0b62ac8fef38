/*
 * Picks NodeTemplate for ActivityNode items and EmptyTemplate for any other item, null included.
 */
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ActivityNodeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NodeTemplate { get; set; }
        /// <summary>
        /// Defaults to a blank template, so non-node items show nothing even when no template is
        /// set.
        /// </summary>
        public DataTemplate EmptyTemplate { get; set; } = new DataTemplate();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ActivityNode)
                return this.NodeTemplate;
            return this.EmptyTemplate;
        }
    }
}
