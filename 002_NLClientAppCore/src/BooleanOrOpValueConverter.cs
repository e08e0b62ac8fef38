using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace NLClientApp.Core
{
    /// <summary>
    /// Multi-binding converter: true when any bound value is true (values that are not bools,
    /// e.g. an unresolved path, count as false). Gives Visible/Collapsed for a Visibility target,
    /// else the bool.
    /// </summary>
    public class BooleanOrOpValueConverter : IMultiValueConverter
    {
        public static readonly BooleanOrOpValueConverter It = new BooleanOrOpValueConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = values != null && values.OfType<bool>().Any(x => x);

            if (targetType == typeof(Visibility))
                return result ? Visibility.Visible : Visibility.Collapsed;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
