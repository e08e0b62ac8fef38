// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. One bar series of a plot: its positions, values and look.
namespace ScottPlot.Plottable
{
    public class BarPlot
    {
        internal BarPlot(string label, double[] positions, double[] values, double barWidth)
        {
            Label = label;
            Positions = positions;
            Values = values;
            BarWidth = barWidth;
        }

        internal string Label { get; }

        /// <summary>
        /// X of each bar's centre.
        /// </summary>
        internal double[] Positions { get; }

        internal double[] Values { get; }

        public double BarWidth { get; set; }

        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.SteelBlue;

        public ScottPlot.Drawing.Font Font { get; } = new ScottPlot.Drawing.Font();

        public bool ShowValuesAboveBars { get; set; }

        /// <summary>
        /// The Y axis the bars are scaled against: 0 left, 1 right.
        /// </summary>
        public int YAxisIndex { get; set; }
    }
}
