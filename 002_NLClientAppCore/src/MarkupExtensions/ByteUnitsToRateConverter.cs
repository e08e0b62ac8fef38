/*
 * Turns a ByteUnits value into its per-second rate label, such as KB/s or Mbit/s, either through a
 * binding or by a direct static call.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteUnitsToRateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ByteUnits units)
            {
                return Convert(units);
            }
            // Null and values of any other type give null instead of a label.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Byte units always use the KB, MB and GB forms here, whatever unit system
        /// ByteUnitsToStringConverter is set to; an enum value outside the eight listed cases
        /// throws.
        /// </summary>
        public static string Convert(ByteUnits units)
        {
            string s = null;
            switch (units)
            {
                case ByteUnits.Byte:
                    s = "B/s";
                    break;
                case ByteUnits.Kilobyte:
                    s = "KB/s";
                    break;
                case ByteUnits.Megabyte:
                    s = "MB/s";
                    break;
                case ByteUnits.Gigabyte:
                    s = "GB/s";
                    break;
                case ByteUnits.Bit:
                    s = "bit/s";
                    break;
                case ByteUnits.Kbit:
                    s = "Kbit/s";
                    break;
                case ByteUnits.Mbit:
                    s = "Mbit/s";
                    break;
                case ByteUnits.Gbit:
                    s = "Gbit/s";
                    break;

                default:
                    throw new Exception("Unit type is not handled: " + units.ToString());
            }
            return s;
        }
    }
}
