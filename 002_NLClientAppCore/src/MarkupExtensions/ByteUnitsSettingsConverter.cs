/*
 * Produces the display label for a byte-units setting. A setting whose source is Default is first
 * resolved to the global GeneralSettings source and units. Auto sources then get a localized auto
 * label, and fixed units get their short name from the shared ByteUnitsToStringConverter method. A
 * resolved default is finally wrapped in a localized template that names the units.
 */
using NLClientApp.Core.Settings;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class ByteUnitsSettingsConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Settings.ByteUnitsSettings bus))
            {
                // Anything that is not a ByteUnitsSettings, null included, shows as an empty
                // label.
                return "";
            }
            ByteUnitsSource source = bus.UnitsSource;
            ByteUnits units = bus.Units;
            bool isDefault = false;

            if (source == ByteUnitsSource.Default)
            {
                source = GeneralSettings.Default.ByteUnitsSource;
                units = GeneralSettings.Default.ByteUnits;
                isDefault = true;
            }

            string text;
            switch (source)
            {
                case ByteUnitsSource.AutoBits:
                    text = LangExtension.GetString("ActivityColAutoBitUnits");
                    break;

                case ByteUnitsSource.AutoBytes:
                    text = LangExtension.GetString("ActivityColAutoByteUnits");
                    break;

                default:
                    text = ByteUnitsToStringConverter.Convert(units);
                    break;
            }

            // Example: a Default setting that resolves to Megabyte under the standard unit system
            // puts MiB in place of {units}.
            if (isDefault)
                text = LangExtension.GetString("ActivityColDefaultUnits").Replace("{units}", text);

            return text;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
