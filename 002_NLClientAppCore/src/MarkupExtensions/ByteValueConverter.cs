/*
 * Formats byte counts and rates in a chosen or automatically picked unit, and parses typed values
 * back to byte counts. All sizes are held in bytes, so a bit is 1/8 and every bit unit is its byte
 * unit divided by 8. Formatting divides a byte count by the unit size and parsing multiplies by
 * it. The instance properties feed ConvertWithParams, which resolves a Default source from
 * GeneralSettings and then either scales to fixed units or picks the largest fitting unit and
 * appends its label.
 */
using NLClientApp.Core.Settings;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteValueConverter : IValueConverter
    {
        #region Constructor

        public ByteValueConverter()
        {
        }

        public ByteValueConverter(ByteUnits units)
        {
            _units = units;
        }

        #endregion

        #region Byte units details

        public const double ByteSize = 1D;
        public const double KilobyteSize = 1024D;
        public const double MegabyteSize = 1024D * KilobyteSize;
        public const double GigabyteSize = 1024D * MegabyteSize;

        public const double BitSize = ByteSize / 8;
        public const double KilobitSize = KilobyteSize / 8;
        public const double MegabitSize = MegabyteSize / 8;
        public const double GigabitSize = GigabyteSize / 8;

        private ByteUnits _units = ByteUnits.Byte;

        public ByteUnits Units { get { return _units; } set { _units = value; } }

        /// <summary>
        /// Decides how Units is used: Custom scales to Units, the auto sources ignore it, and
        /// Default swaps in the global source and units.
        /// </summary>
        public ByteUnitsSource UnitsSource { get; set; }

        public bool AddUnits { get; set; } = false;
        /// <summary>
        /// Only the auto sources honour this, by appending /s to the label.
        /// </summary>
        public bool IsRate { get; set; } = false;

        /// <summary>
        /// When false, values are cut to two decimals instead of rounded; see Round.
        /// </summary>
        public bool RoundEnabled { get; set; } = true;

        public const int RoundDigits = 2;

        #endregion

        #region Value to string

        public virtual object Convert(object valueObject, Type targetType, object parameter, CultureInfo culture)
        {
            double value;
            if (valueObject is IConvertible iconv)
            {
                // A null format provider means a string value is parsed with the current culture.
                value = iconv.ToDouble(null);
            }
            else
            {
                // A value that is not IConvertible, null included, gives the number 0 rather than
                // a string.
                return 0;
            }

            return this.Convert(value);
        }


        public static string ConvertWithParams(ByteUnitsSource unitsSource, ByteUnits units, double value, bool isRate, bool roundEnabled)
        {
            if (unitsSource == ByteUnitsSource.Default)
            {
                unitsSource = GeneralSettings.Default.ByteUnitsSource;
                units = GeneralSettings.Default.ByteUnits;
            }

            // Fixed units yield the bare number, with no unit label and with isRate ignored;
            // example: 1536 bytes in Kilobyte gives 1.5, written in the current culture's format.
            switch (unitsSource)
            {
                case ByteUnitsSource.Default:
                    return Round(Convert(value, units), roundEnabled).ToString();
                case ByteUnitsSource.Custom:
                    return Round(Convert(value, units), roundEnabled).ToString();
                case ByteUnitsSource.AutoBits:
                    return GetAuto(unitsSource, units, isRate, value, roundEnabled);
                case ByteUnitsSource.AutoBytes:
                    return GetAuto(unitsSource, units, isRate, value, roundEnabled);
                default:
                    return value.ToString();
            }
        }

        private static string GetAuto(ByteUnitsSource source, ByteUnits units, bool isRate, double value, bool roundEnabled)
        {
            // The unit family comes from the source, not from units; example: 2,000,000 bytes is
            // not under 1024^2 but is under 1024^3, so AutoBytes picks Megabyte and, with
            // rounding, gives 1.91 MiB under the standard scheme.
            units = source == ByteUnitsSource.AutoBits ? GetAutoUnitsBits(value) : GetAutoUnits(value);

            value = Convert(value, units);
            string s = Round(value, roundEnabled).ToString() + " " + ByteUnitsToStringConverter.Convert(units);
            if (isRate)
            {
                s += "/s";
            }
            return s;
        }

        public static double Round(double value, bool round)
        {
            // Math.Round with no mode rounds halves to even. When rounding is off and this rounded
            // up, one hundredth is taken back, so 1.236 becomes 1.23 instead of 1.24, while 1.234
            // stays 1.23.
            double res = Math.Round(value, RoundDigits);
            if (!round && res > value)
            {
                res -= 1D / Math.Pow(10, RoundDigits);
            }
            return res;
        }

        public string Convert(double value)
        {
            return ConvertWithParams(this.UnitsSource, this.Units, value, this.IsRate, this.RoundEnabled);
        }

        #endregion

        #region String to bytes

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Parses with the current culture, scales by _units alone without consulting
                // UnitsSource, and casts in a checked context; example: 1.5 in Kilobyte gives
                // 1536. A non-string value, unparsable text, a negative result or one above
                // uint.MaxValue throws, and the original value is returned unchanged.
                uint ret = checked((uint)Convert((string)value, _units));
                return ret;
            }
            catch
            {
                return value;
            }
        }

        #endregion

        #region Manual convertors

        public static double Convert(double value, ByteUnits units)
        {
            return value / GetUnitSize(units);
        }

        public static double Convert(string value, ByteUnits units)
        {
            return double.Parse(value) * GetUnitSize(units);
        }

        #endregion

        #region Get Units

        public static double GetUnitSize(ByteUnits units)
        {
            double size;
            switch (units)
            {
                case ByteUnits.Byte:
                    size = ByteSize;
                    break;

                case ByteUnits.Kilobyte:
                    size = KilobyteSize;
                    break;

                case ByteUnits.Megabyte:
                    size = MegabyteSize;
                    break;

                case ByteUnits.Gigabyte:
                    size = GigabyteSize;
                    break;

                case ByteUnits.Bit:
                    size = BitSize;
                    break;

                case ByteUnits.Kbit:
                    size = KilobitSize;
                    break;

                case ByteUnits.Mbit:
                    size = MegabitSize;
                    break;

                case ByteUnits.Gbit:
                    size = GigabitSize;
                    break;

                default:
                    throw new Exception("Unit type is not handled: " + units.ToString());

            }

            return size;
        }

        /// <summary>
        /// Thresholds are in bytes: under 1024 stays Byte, under 1024^2 is Kilobyte, under 1024^3
        /// is Megabyte, and anything larger is Gigabyte.
        /// </summary>
        public static ByteUnits GetAutoUnits(double value)
        {
            if (value < KilobyteSize)
                return ByteUnits.Byte;
            if (value < MegabyteSize)
                return ByteUnits.Kilobyte;
            if (value < GigabyteSize)
                return ByteUnits.Megabyte;

            return ByteUnits.Gigabyte;
        }

        /// <summary>
        /// Thresholds are the bit unit sizes in bytes; example: 100 bytes is under 128 and gives
        /// Bit, which formats as 800.
        /// </summary>
        public static ByteUnits GetAutoUnitsBits(double value)
        {
            if (value < KilobitSize)
                return ByteUnits.Bit;
            if (value < MegabitSize)
                return ByteUnits.Kbit;
            if (value < GigabitSize)
                return ByteUnits.Mbit;

            return ByteUnits.Gbit;
        }

        public static ByteUnits GetAutoUnits(double value, ByteUnits preferred)
        {
            if (!IsBits(preferred))
                return GetAutoUnits(value);
            return GetAutoUnitsBits(value);
        }

        public static bool IsBits(ByteUnits units)
        {
            return (int)units >= (int)ByteUnits.Bit;
        }

        #endregion

        /// <summary>
        /// Returns the unit in which the byte count, multiplied by 10^digits, is a whole number
        /// with the smallest value. Example: with digits 0, 1536 bytes is 1536 B but 12 Kbit, so
        /// Kbit wins; with digits 1, Kilobyte gives 15, which beats 120 Kbit, so Kilobyte wins. A
        /// count of zero, or one with no smaller whole form, stays Byte.
        /// </summary>
        public static ByteUnits GetMaxUnits(long bytes, int digits = 0)
        {
            var maxUnit = ByteUnits.Byte;
            long minVal = bytes;
            var pow = 1L;
            while (digits-- > 0)
                pow *= 10;

            foreach (var unit in Enum.GetValues(typeof(ByteUnits)).Cast<ByteUnits>())
            {
                var convValue = Convert(bytes, unit) * pow;
                var longVal = (long)Math.Truncate(convValue);

                if (convValue == longVal && longVal < minVal)
                {
                    maxUnit = unit;
                    minVal = longVal;
                }
            }

            return maxUnit;
        }
    }
}
