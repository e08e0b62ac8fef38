/*
 * Passes a non-empty string through and turns null, empty or non-string values into DefaultValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class StringToDefaultConverter : IValueConverter
    {
        public string DefaultValue { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str && !String.IsNullOrEmpty(str))
                return str;
            return DefaultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 
            throw new NotImplementedException();
    }
}
