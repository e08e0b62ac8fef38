/*
 * Builds a display string from a localized text chosen by the binding's string parameter and the
 * bound value.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class LangValueConverter : IValueConverter
    {
        public string Format { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s;
            // Without a string parameter the value passes through unchanged.
            if (parameter is string str)
            {
                s = LangExtension.GetString(str);

                // Without Format the value replaces "{value}" in the text. With Format, {0} is the
                // text and {1} the value, so "{0}: {1}" gives "Text: 5".
                if (Format == null)
                    return s.Replace("{value}", value.ToString());
                else
                    return String.Format(Format, s, value.ToString());
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 
            throw new NotImplementedException();
    }
}
