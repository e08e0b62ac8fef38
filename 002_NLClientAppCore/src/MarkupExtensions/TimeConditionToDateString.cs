/*
 * Describes when a time condition applies as localized text. It fills the condition's date or day
 * of month into a language template, or reuses the enum's localized name for conditions without a
 * date. GetDayList separately lists chosen weekdays in the order of the current culture's week.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class TimeConditionToDateString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value as ViewModels.TimeConditionVM);
        }

        public static string Convert(ViewModels.TimeConditionVM condition)
        {
            // The as cast in the binding path turns any non-TimeConditionVM value into null, so
            // inputs of the wrong type also end in this exception.
            if (condition == null)
                throw new ArgumentException("Value must be of type TimeConditionVM");

            switch (condition.TimeConditionType)
            {
                case NetLimiter.Service.TimeConditionType.Ever:
                case NetLimiter.Service.TimeConditionType.TimeSpan:
                    // Passes RuleConditionTimeType as the converter parameter; if that converter
                    // returns something other than a string, the result is null.
                    return new EnumToLangConverter().Convert(condition.TimeConditionType, typeof(string), "RuleConditionTimeType", null) as string;

                case NetLimiter.Service.TimeConditionType.Once:
                    // The long date form follows the current culture.
                    return LangExtension.GetString("RuleConditionTimeTypeOnceText").Replace("{dateTime}", condition.Time.ToLongDateString());

                case NetLimiter.Service.TimeConditionType.DayOfMonth:
                    {
                        return LangExtension.GetString("RuleConditionTimeTypeDayOfMonthText").Replace("{day}", condition.DayOfMonth.ToString());
                    }

                default:
                    return "Unknown";
            }
        }

        public static string GetDayList(IEnumerable<DayOfWeek> days)
        {
            string text = null;
            // Starting from the culture's first day and wrapping with % 7 lists the days in the
            // user's week order; example: with Monday first and days {Sunday, Monday}, an English
            // culture gives Mo,Su. If no day matches, the result is null, not an empty string.
            int day = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            for (int i = 0; i < 7; i++)
            {
                DayOfWeek d = (DayOfWeek)(day++ % 7);
                if (days.Contains(d))
                {
                    if (text != null)
                        text += ",";
                    text += CultureInfo.CurrentCulture.DateTimeFormat.GetShortestDayName(d);
                }
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
