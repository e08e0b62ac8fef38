/*
 * Provides a fixed set of three byte-column choices for a combo switch, listed in a set order; the
 * private constructor stops other code from creating more.
 */
using System.Collections.Generic;
using Locktime.Wpf.Controls;

namespace NLClientApp.Activity
{
    public class BytesColType : ComboSwitchItem
    {
        BytesColType() { }

        /// <summary>
        /// Lazy iterator that reads the static fields each time it is enumerated, always yielding
        /// Totals, Rate, Other.
        /// </summary>
        public static IEnumerable<BytesColType> BytesColTypes
        {
            get
            {
                yield return Totals;
                yield return Rate;
                yield return Other;
            }
        }

        public static BytesColType Totals = new BytesColType { Name = "Total" };
        public static BytesColType Rate = new BytesColType { Name = "Rate" };
        /// <summary>
        /// The only one of the three options set to IsIgnored.
        /// </summary>
        public static BytesColType Other = new BytesColType { Name = "Other", IsIgnored = true };
    }
}
