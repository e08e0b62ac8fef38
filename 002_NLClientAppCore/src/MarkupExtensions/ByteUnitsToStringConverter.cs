/*
 * Names a ByteUnits value with a short label in one of two schemes: a Windows style with KB, MB
 * and GB, or a standard style with KiB, MiB and GiB, while bit units read the same in both. A
 * process-wide default scheme, set by SetDefaultByteUnitsSystem, is used by the static Convert
 * that other converters call. Each instance copies that default when it is created and can be
 * given its own method through ConvertMethod.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteUnitsToStringConverter : IValueConverter
    {
        #region Byte size switch

        /// <summary>
        /// Shared by every caller of the static Convert, so changing it relabels all units shown
        /// through that path from then on; it starts as the standard scheme.
        /// </summary>
        private static ByteUnitsToStringMethod _defaultConvertMethod = ConvertStandard;

        /// <summary>
        /// Read from the default once, at construction, so a later change of the default does not
        /// reach instances that already exist.
        /// </summary>
        private ByteUnitsToStringMethod _convertMethod = DefaultConvertMethod;

        public ByteUnitsToStringMethod ConvertMethod
        {
            get { return _convertMethod; }
            // Null is refused, which lets Convert call the delegate without a check.
            set { _convertMethod = value ?? throw new ArgumentNullException(); }
        }

        public static ByteUnitsToStringMethod DefaultConvertMethod
        {
            get { return _defaultConvertMethod; }
            set { _defaultConvertMethod = value ?? throw new ArgumentNullException(); }
        }

        public static void SetDefaultByteUnitsSystem(ByteUnitsSystem system)
        {
            // Values other than Windows and Standard leave the current default unchanged.
            switch (system)
            {
                case ByteUnitsSystem.Windows:
                    DefaultConvertMethod = ConvertWindows;
                    break;

                case ByteUnitsSystem.Standard:
                    DefaultConvertMethod = ConvertStandard;
                    break;
            }
        }

        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ByteUnits units)
            {
                return this.ConvertMethod(units);
            }
            // Null and non-ByteUnits values give null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(ByteUnits units)
        {
            return DefaultConvertMethod(units);
        }
      
        public static string ConvertWindows(ByteUnits units)
        {
            string s = null;
            switch (units)
            {
                case ByteUnits.Byte:
                    s = "B"; // B (Byte)
                    break;
                case ByteUnits.Kilobyte:
                    s = "KB";
                    break;
                case ByteUnits.Megabyte:
                    s = "MB";
                    break;
                case ByteUnits.Gigabyte:
                    s = "GB";
                    break;
                case ByteUnits.Bit:
                    s = "bit";
                    break;
                case ByteUnits.Kbit:
                    s = "kbit";
                    break;
                case ByteUnits.Mbit:
                    s = "Mbit";
                    break;
                case ByteUnits.Gbit:
                    s = "Gbit";
                    break;

                default:
                    throw new Exception("Unit type is not handled: " + units.ToString());
            }
            return s;
        }

        /// <summary>
        /// Example: Kilobyte gives KiB here but KB in ConvertWindows; an unlisted enum value throws
        /// in both methods.
        /// </summary>
        public static string ConvertStandard(ByteUnits units)
        {
            string s = null;
            switch (units)
            {
                case ByteUnits.Byte:
                    s = "B";
                    break;
                case ByteUnits.Kilobyte:
                    s = "KiB";
                    break;
                case ByteUnits.Megabyte:
                    s = "MiB";
                    break;
                case ByteUnits.Gigabyte:
                    s = "GiB";
                    break;
                case ByteUnits.Bit:
                    s = "bit";
                    break;
                case ByteUnits.Kbit:
                    s = "kbit";
                    break;
                case ByteUnits.Mbit:
                    s = "Mbit";
                    break;
                case ByteUnits.Gbit:
                    s = "Gbit";
                    break;

                default:
                    throw new Exception("Unit type is not handled: " + units.ToString());
            }
            return s;
        }
    }
}
