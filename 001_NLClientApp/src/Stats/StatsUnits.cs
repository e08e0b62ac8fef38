/*
 * Describes a display unit for traffic amounts: a size prefix from Single to Tera, combined with
 * either bits or bytes. It also supplies short and long display names and the number of bytes in
 * one unit. Instances compare by value: ==, !=, Equals and GetHashCode use only the type and the
 * bits flag, so two separately created units of the same kind are equal. Names come from
 * ByteUnitsToStringConverter, from localized strings or from fixed literals, and a type outside
 * the switch yields "UnknownType".
 */
using NLClientApp.Core.MarkupExtensions;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsUnits
    {
        /// <summary>
        /// Both fields are set only in the constructor, so equality and the hash code stay stable
        /// while an instance is held in a set or dictionary.
        /// </summary>
        private StatsUnitsType _type;
        private bool _bits;

        public static bool operator==(StatsUnits a, StatsUnits b)
        {
            // The casts to object stop the null checks from calling this operator recursively. Two
            // nulls are equal through ReferenceEquals, and exactly one null is never equal.
            return ReferenceEquals(a, b) || ((object)a != null && (object)b != null && a.IsBits == b.IsBits && a.Type == b.Type);
        }

        public static bool operator!=(StatsUnits a, StatsUnits b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            var item = obj as StatsUnits;
            if ((object)item == null)
                return false;

            // Delegates to the operator, so Equals and == always agree.
            return this == item;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as ==, which gives equal units equal hashes.
            return ((int)_type * 397) ^ (_bits ? 1 : 0);
        }

        /// <summary>
        /// Default arguments make a parameterless instance mean kilobytes.
        /// </summary>
        public StatsUnits(StatsUnitsType type = StatsUnitsType.Kilo, bool bits = false)
        {
            _type = type;
            _bits = bits;
        }

        public StatsUnitsType Type => _type;

        public bool IsBits => _bits;

        /// <summary>
        /// Bit units use converter strings up to Giga and the literal "Tbit" for Tera. Byte units
        /// use converter strings up to Giga and a localized string for Tera.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (_bits)
                {
                    switch(_type)
                    {
                        case StatsUnitsType.Single:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Bit);
                        case StatsUnitsType.Kilo:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Kbit);
                        case StatsUnitsType.Mega:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Mbit);
                        case StatsUnitsType.Giga:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Gbit);
                        case StatsUnitsType.Tera:
                            return "Tbit";
                    }
                }
                else
                {
                    switch (_type)
                    {
                        case StatsUnitsType.Single:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Byte);
                        case StatsUnitsType.Kilo:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Kilobyte);
                        case StatsUnitsType.Mega:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Megabyte);
                        case StatsUnitsType.Giga:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Gigabyte);
                        case StatsUnitsType.Tera:
                            return LangExtension.GetString("StatsUnitsTypeShortTeraBytes");
                    }
                }

                // Reached only for a value outside the listed types.
                return "UnknownType";
            }
        }

        /// <summary>
        /// Bit units reuse the same strings as ShortName; only byte units have separate localized
        /// long names.
        /// </summary>
        public string LongName
        {
            get
            {
                if(_bits)
                {
                    switch (_type)
                    {
                        case StatsUnitsType.Single:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Bit);
                        case StatsUnitsType.Kilo:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Kbit);
                        case StatsUnitsType.Mega:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Mbit);
                        case StatsUnitsType.Giga:
                            return ByteUnitsToStringConverter.Convert(ByteUnits.Gbit);
                        case StatsUnitsType.Tera:
                            return "Tbit";
                    }
                }
                else
                {
                    switch (_type)
                    {
                        case StatsUnitsType.Single:
                            return LangExtension.GetString("StatsUnitsTypeLongBytes");
                        case StatsUnitsType.Kilo:
                            return LangExtension.GetString("StatsUnitsTypeLongKiloBytes");
                        case StatsUnitsType.Mega:
                            return LangExtension.GetString("StatsUnitsTypeLongMegaBytes");
                        case StatsUnitsType.Giga:
                            return LangExtension.GetString("StatsUnitsTypeLongGigaBytes");
                        case StatsUnitsType.Tera:
                            return LangExtension.GetString("StatsUnitsTypeLongTeraBytes");
                    }
                }

                // Reached only for a value outside the listed types.
                return "UnknownType";
            }
        }

        /// <summary>
        /// Bytes per unit, in binary steps of 1024. Each bit value is the byte value divided by 8:
        /// Single bit is 0.125 and Kilo bit is 1024/8 = 128. An unknown type falls back to 1.
        /// </summary>
        public double Multiplier
        {
            get
            {
                switch (_type)
                {
                    case StatsUnitsType.Single:
                        if (_bits)
                            return 1.0 / 8.0;
                        else
                            return 1;
                    case StatsUnitsType.Kilo:
                        return _bits ? 128.0 : 1024;
                    case StatsUnitsType.Mega:
                        // The ternary widens the int branch to double, so 1024 * 1024 becomes
                        // 1048576.0.
                        return _bits ? 131072.0 : (1024 * 1024);
                    case StatsUnitsType.Giga:
                        return _bits ? 134217728.0 : (1024 * 1024 * 1024);
                    case StatsUnitsType.Tera:
                        // The L suffixes make the product long, because 1024^4 = 1,099,511,627,776
                        // does not fit in an int.
                        return _bits ? 137438953472.0 : (1024L * 1024L * 1024L * 1024L);
                }

                return 1;
            }
        }
    }
}
