/*
 * Maps a bound value to one of two Visibility values by treating it as true or false: a bool as it
 * is, an int by being nonzero, a string by containing non-whitespace, and anything else by being
 * non-null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region Visibility details

        public Visibility FalseVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Left unset, this is Visibility.Visible, the enum's zero value, so by default true shows
        /// the element and false collapses it.
        /// </summary>
        public Visibility TrueVisibility { get; set; }

        #endregion Visibility details

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int gets the zero test; a boxed long or double 0 reaches the final null
            // check and, being non-null, counts as true.
            if (value is bool)
            {
                bool b = (bool)value;

                return b ? this.TrueVisibility : this.FalseVisibility;
            }
            else if (value is int)
            {
                int v = (int)value;
                return v == 0 ? this.FalseVisibility : this.TrueVisibility;
            }
            else if (value is string)
            {
                string s = value as string;
                return string.IsNullOrWhiteSpace(s) ? this.FalseVisibility : this.TrueVisibility;
            }
            else
                return (value == null) ? this.FalseVisibility : this.TrueVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }
}
