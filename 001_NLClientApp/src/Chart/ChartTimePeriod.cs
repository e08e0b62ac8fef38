/*
 * Describes one chart time window: a localized name for the selection list and, through the static
 * TimeInSeconds, the window length in seconds. ChartControl uses that length to limit points per
 * series and to choose the X-axis step.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.TrafficChart2;

namespace NLClientApp.Chart
{
    public class ChartTimePeriod
    {
        private ChartTimePeriodType _type;

        public ChartTimePeriod(ChartTimePeriodType type = ChartTimePeriodType.min10)
        {
            _type = type;
        }

        public ChartTimePeriodType Type 
        {
            get { return _type; }
        }

        /// <summary>
        /// sec20 and the multi-minute values format their number into a shared template, while min1
        /// has a string of its own.
        /// </summary>
        public string Name
        {
            get
            {
                switch (_type)
                {
                    case ChartTimePeriodType.sec20:
                        return string.Format(LangExtension.GetString("TrafficChartTimeSecs"), 20);
                    case ChartTimePeriodType.min1:
                        return LangExtension.GetString("TrafficChartTime1Min");
                    case ChartTimePeriodType.min5:
                        return string.Format(LangExtension.GetString("TrafficChartTimeMins"), 5);
                    case ChartTimePeriodType.min10:
                        return string.Format(LangExtension.GetString("TrafficChartTimeMins"), 10);
                    case ChartTimePeriodType.min20:
                        return string.Format(LangExtension.GetString("TrafficChartTimeMins"), 20);
                    default:
                        return "UnknownType";
                }
            }
        }

        /// <summary>
        /// Example: min5 returns 300, so at most 300 points are drawn and GetXAxisIntervalSize
        /// picks a 60 s step. Unlisted values fall back to 600, the same as the min10 default.
        /// </summary>
        public static int TimeInSeconds(ChartTimePeriodType type)
        {
            switch (type)
            {
                case ChartTimePeriodType.sec20:
                    return 20;
                case ChartTimePeriodType.min1:
                    return 60;
                case ChartTimePeriodType.min5:
                    return 300;
                case ChartTimePeriodType.min10:
                    return 600;
                case ChartTimePeriodType.min20:
                    return 1200;
                default:
                    return 600;
            }
        }
    }
}
