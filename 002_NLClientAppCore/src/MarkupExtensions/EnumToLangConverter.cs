using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// Shows an enum value as the text of the resource key prefix + member name, e.g.
    /// "FilterType" + Zone gives the text of FilterTypeZone. In XAML the prefix is the converter
    /// parameter.
    /// </summary>
    public class EnumToLangConverter : IValueConverter
    {
        public static string Convert(string prefix, object value)
        {
            if (value == null)
                return null;
            return LangExtension.GetString(prefix + value.ToString());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(parameter as string, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
