/*
 * Joins a list of tags into one comma-separated string, or gives EmptyValue when there are no
 * tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class TagListToString : IValueConverter
    {
        public string EmptyValue { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ["a", "b"] becomes "a, b". Null, an empty list or a value that is not a string
            // sequence gives EmptyValue.
            if (value is IEnumerable<string> tagList && tagList.Any())
                return String.Join(", ", tagList);
            return EmptyValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 
            throw new NotImplementedException();
    }
}
