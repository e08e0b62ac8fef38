/*
 * Converts a FlowPriority to its localized name for display, and can show None as Normal.
 */
using NetLimiter.Service;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class PriToString : IValueConverter
    {
        public bool NoneToNormal { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null converts to null. A non-null value that is not a FlowPriority fails the
            // unboxing cast.
            if (value != null)
                return Convert((FlowPriority)value, NoneToNormal);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public static string Convert(FlowPriority pri, bool noneToNormal)
        {
            // With the flag set, None shows the "PriValNormal" text.
            if(noneToNormal && pri == FlowPriority.None)
                pri = FlowPriority.Normal;
            switch (pri)
            {
                case FlowPriority.None:
                    return LangExtension.GetString("PriValNone");
                case FlowPriority.Low:
                    return LangExtension.GetString("PriValLow");
                case FlowPriority.Normal:
                    return LangExtension.GetString("PriValNormal");
                case FlowPriority.High:
                    return LangExtension.GetString("PriValHigh");
                case FlowPriority.Critical:
                    return LangExtension.GetString("PriValCritical");
                // Undefined values get a fixed, non-localized "Unknown".
                default:
                    return "Unknown";
            }
        }
    }
}
