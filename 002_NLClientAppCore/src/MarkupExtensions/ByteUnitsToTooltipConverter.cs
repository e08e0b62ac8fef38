/*
 * Builds the longer tooltip text for a ByteUnits value, pairing each short name with its full name
 * and size. Byte multiples are described as powers of 1024 and bit multiples as powers of 1000.
 * The short names are fixed and do not follow the unit system chosen in
 * ByteUnitsToStringConverter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteUnitsToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ByteUnits units)
            {
                return Convert(units);
            }
            // Null and values of other types give null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Can be called without a binding; an enum value outside the eight cases throws.
        /// </summary>
        public static string Convert(ByteUnits units)
        {
            string s = null;
            switch (units)
            {
                case ByteUnits.Byte:
                    s = "B (Byte)";
                    break;
                case ByteUnits.Kilobyte:
                    s = "KB (Kilobyte = 1024 B)";
                    break;
                case ByteUnits.Megabyte:
                    s = "MB (Megabyte = 1024^2 B)";
                    break;
                case ByteUnits.Gigabyte:
                    s = "GB (Gigabyte = 1024^3 B)";
                    break;
                case ByteUnits.Bit:
                    s = "bit (bit)";
                    break;
                case ByteUnits.Kbit:
                    s = "Kbit (Kilobit = 1000 bit)";
                    break;
                case ByteUnits.Mbit:
                    s = "Mbit (Megabit = 1000^2 bit)";
                    break;
                case ByteUnits.Gbit:
                    s = "Gbit (Gigabit = 1000^3 bit)";
                    break;

                default:
                    throw new Exception("Unit type is not handled: " + units.ToString());
            }
            return s;
        }
    }
}
