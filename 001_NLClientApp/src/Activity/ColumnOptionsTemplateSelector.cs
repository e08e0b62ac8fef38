/*
 * Picks the options row template for each column: the Name column gets NameTemplate, other columns
 * with byte units settings get ByteValueTemplate, and anything else, including items that are not
 * OptionsColumnInfoVM, gets DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Activity
{
    public class ColumnOptionsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate NameTemplate { get; set; }
        public DataTemplate ByteValueTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is OptionsColumnInfoVM info)
            {
                if (info.ColumnInfo.ColumnId == ActivityColumnId.Name)
                    return NameTemplate;

                if (info.ColumnInfo.ByteUnitsSettings != null)
                    return ByteValueTemplate;
            }
            return DefaultTemplate;

        }
    }
}
