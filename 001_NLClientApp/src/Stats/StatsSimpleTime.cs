/*
 * Represents a named preset time range. Type selects the preset, Name gives its localized label,
 * and Start and End compute the range from the current clock on every read, so two reads can
 * differ as time passes. Presets without a case of their own fall back to today at midnight for
 * Start and to now for End, and Custom gets these same defaults.
 */
using NLClientApp.Stats;
using System;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsSimpleTime
    {
        private StatsSimpleTimeType _type;
        public StatsSimpleTime()
        {
            Type = StatsSimpleTimeType.Today;
        }
        public StatsSimpleTime(StatsSimpleTimeType type)
        {
            Type = type;
        }
        public StatsSimpleTimeType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case StatsSimpleTimeType.LastHour: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeLastHour");
                    case StatsSimpleTimeType.Last12Hours: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeLast12Hours");
                    case StatsSimpleTimeType.Last24Hours: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeLast24Hours");
                    case StatsSimpleTimeType.LastMonth: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeLastMonth");
                    case StatsSimpleTimeType.Today: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeToday");
                    case StatsSimpleTimeType.ThisWeek: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeThisWeek");
                    case StatsSimpleTimeType.ThisMonth: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeThisMonth");
                    case StatsSimpleTimeType.ThisYear: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeThisYear");
                    case StatsSimpleTimeType.All: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeAll");
                    case StatsSimpleTimeType.Custom: return Core.MarkupExtensions.LangExtension.GetString("StatsSimpleTimeTypeCustom");
                    default: return "Unknown type";
                }
            }
        }
       
        public DateTime End
        {
            get
            {
                switch (Type)
                {
                    // Subtracting the current day number steps back to the last day of the
                    // previous month, at midnight. On the 15th, going back 15 days lands there.
                    case StatsSimpleTimeType.LastMonth: return DateTime.Today.AddDays(-1 * DateTime.Now.Day);
                    default: return DateTime.Now;
                }
            }
        }

        public DateTime Start
        {
            get
            {
                switch (Type)
                {
                    case StatsSimpleTimeType.LastHour: return DateTime.Now.AddHours(-1);
                    case StatsSimpleTimeType.Last12Hours: return DateTime.Now.AddHours(-12);
                    case StatsSimpleTimeType.Last24Hours: return DateTime.Now.AddHours(-24);
                    // AddMonths handles the change of year, so in January this gives the first of
                    // December of the previous year.
                    case StatsSimpleTimeType.LastMonth: return new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1);
                    // All uses a fixed constant start date.
                    case StatsSimpleTimeType.All: return new DateTime(2013, 1, 1);
                    // Shifting DayOfWeek by 6 mod 7 makes Monday 0 and Sunday 6, so weeks start on
                    // Monday. On a Wednesday (3) the offset is 2 days back.
                    case StatsSimpleTimeType.ThisWeek: return DateTime.Today.AddDays(-1 * (((int)DateTime.Today.DayOfWeek + 6) % 7));
                    // Going back Day minus 1 days reaches the first of the month; on the 15th that
                    // is 14 days.
                    case StatsSimpleTimeType.ThisMonth: return DateTime.Today.AddDays(-1 * DateTime.Today.Day + 1);
                    // The same idea applied to DayOfYear lands on the first day of the year.
                    case StatsSimpleTimeType.ThisYear: return DateTime.Today.AddDays(-1 * DateTime.Today.DayOfYear + 1);
                    default: return DateTime.Today;
                }
            }
        }
    }
}
