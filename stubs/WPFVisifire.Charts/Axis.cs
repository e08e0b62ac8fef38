// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. A chart axis; it only holds its settings.
using System;

namespace Visifire.Charts
{
    public class Axis
    {
        public AxisTypes AxisType { get; set; } = AxisTypes.Primary;

        /// <summary>
        /// Distance between two ticks; NaN leaves it to the chart.
        /// </summary>
        public double Interval { get; set; } = double.NaN;

        public bool Enabled { get; set; } = true;

        public string Title { get; set; }
    }
}
