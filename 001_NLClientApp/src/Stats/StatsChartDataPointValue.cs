/*
 * Holds one chart data point: a numeric value that can be changed, a short name used as its label,
 * and a long name used to build its tooltip text.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;

namespace NLClientApp.Stats
{
    public class StatsChartDataPointValue
    {
        private string _shortName;
        private string _longName;
        private double _yValue;
        public StatsChartDataPointValue(double yValue, string shortName, string longName)
        {
            _shortName = shortName;
            _longName = longName;
            YValue = yValue;
        }

        public double YValue
        {
            get
            {
                return _yValue;
            }
            set
            {
                _yValue = value;
            }
        }
        public string Label
        {
            get
            {
                return _shortName;
            }
        }

        public string ToolTip
        {
            get
            {
                // The #YValue and #Percentage tokens are returned literally after the long name;
                // nothing in this class substitutes them.
                return _longName + ", #YValue (#Percentage%)";
            }
        }
    }
}
