/*
 * Converts a ByteUnitsSystem value to a fixed English label for bindings, either short or, when
 * Verbose is set, with the kilobyte size it means. The static methods can also be called from
 * code.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteUnitsSystemToStringConverter : IValueConverter
    {
        public bool Verbose { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ByteUnitsSystem val;

            // Null or any value that is not a ByteUnitsSystem converts to null.
            if (value is ByteUnitsSystem)
                val = (ByteUnitsSystem)value;
            else return null;
            
            if (!Verbose)
                return Convert(val);

            return ConvertVerbose(val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 
            throw new NotImplementedException();

        /// <summary>
        /// Returns "Unknown" for values outside the two named members.
        /// </summary>
        public static string Convert(ByteUnitsSystem system)
        {
            switch (system)
            {
                case ByteUnitsSystem.Windows:
                    return "Windows";
                case ByteUnitsSystem.Standard:
                    return "Standard";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Each verbose label gives the unit symbol that system uses for 1024 bytes.
        /// </summary>
        public static string ConvertVerbose(ByteUnitsSystem system)
        {
            switch (system)
            {
                case ByteUnitsSystem.Windows:
                    return "Windows (KB = 1024 B)";
                case ByteUnitsSystem.Standard:
                    return "Standard (KiB = 1024 B)";
                default:
                    return "Unknown";
            }
        }
    }
}
