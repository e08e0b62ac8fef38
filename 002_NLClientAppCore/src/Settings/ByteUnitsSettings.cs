using NLClientApp.Core.MarkupExtensions;
using System;

namespace NLClientApp.Core.Settings
{
    /// <summary>
    /// Units of one byte column: Default follows GeneralSettings, Custom uses Units, the auto
    /// sources pick the unit per value. Stored with the column info, so serializable.
    /// </summary>
    [Serializable]
    public class ByteUnitsSettings
    {
        public bool IsRate { get; set; }
        public ByteUnitsSource UnitsSource { get; set; }
        public ByteUnits Units { get; set; }

        public string Convert(double value)
        {
            return ByteValueConverter.ConvertWithParams(UnitsSource, Units, value, IsRate, true);
        }
    }
}
