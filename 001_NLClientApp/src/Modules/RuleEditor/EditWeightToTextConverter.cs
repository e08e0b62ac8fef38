/*
 * Converts rule weights for display, showing 0 as a localized default label and any other int as
 * digits, and parses edited text back into a weight.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using NLClientApp.Core.ViewModels;
using Locktime.Wpf.MarkupExtensions;

namespace NLClientApp.Modules.RuleEditor
{
    public class EditWeightToTextConverter : IValueConverter
    {
        string _defWeightStr = LangExtension.GetString("RuleWeightValue0");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int))
                return value;
            int i = (int)value;

            if (i == 0)
                return _defWeightStr;

            return i.ToString();
        }

        /// <summary>
        /// Empty text, the localized label or "default" in any letter case give 0; text parsing to
        /// an int from 0 to int.MaxValue - 1 gives that int, so "25" becomes 25 while "-3" or
        /// non-numeric text is returned unchanged as a string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                return value;
            string s = (string)value;

            if (String.IsNullOrEmpty(s)
                || String.Equals(s, _defWeightStr, StringComparison.InvariantCultureIgnoreCase)
                || String.Equals(s, "default", StringComparison.InvariantCultureIgnoreCase))
                return 0;

            int i;
            if (int.TryParse(s, out i) && i >= 0 && i < int.MaxValue)
                return i;

            return value;
        }
    }
}
