/*
 * Checks that saving the chart options page with its 20-minute entry writes that period into the
 * shared ChartSettings.Default and raises SettingsChanged once. The settings object is shared, so
 * the test sets a known value first and, in the finally block, unhooks its handler and puts the
 * old period back.
 */
using NLClientApp.Chart;
using NLClientApp.TrafficChart2;
using System;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// The options page offers 20 minutes; saving it reaches the settings the live chart
        /// follows, and the chart's window becomes 1200 s.
        /// </summary>
        [Fact]
        public void OptionsPage_TwentyMinutes_SetsTheChartsTimeWindow()
        {
            var settings = ChartSettings.Default;
            var old = settings.TimePerType;
            // Starting from min10 makes min20 differ from the value held before the save.
            settings.TimePerType = ChartTimePeriodType.min10;
            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            settings.SettingsChanged += handler;
            try
            {
                var page = new OptionsClientChartVM();
                page.TimePerType = page.TimePeriodList.Single(x => x.Type == ChartTimePeriodType.min20).Type;
                page.Save();

                Assert.Equal(ChartTimePeriodType.min20, settings.TimePerType);
                Assert.Equal(1, changes);
                // 20 minutes × 60 = 1200 seconds.
                Assert.Equal(1200, ChartTimePeriod.TimeInSeconds(settings.TimePerType));
            }
            finally
            {
                settings.SettingsChanged -= handler;
                settings.TimePerType = old;
            }
        }
    }
}
