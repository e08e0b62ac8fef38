// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. A plot: its colours, its four axes and its bar series; calls only record state, which
// WpfPlot draws.
using System.Collections.Generic;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace ScottPlot
{
    public class Plot
    {
        private readonly List<BarPlot> _bars = new List<BarPlot>();

        public Plot()
        {
            XAxis = new Axis(0);
            XAxis2 = new Axis(1);
            YAxis = new Axis(0);
            YAxis2 = new Axis(1);
        }

        public Axis XAxis { get; }

        public Axis XAxis2 { get; }

        public Axis YAxis { get; }

        public Axis YAxis2 { get; }

        public Axis BottomAxis => XAxis;

        public Axis TopAxis => XAxis2;

        public Axis LeftAxis => YAxis;

        public Axis RightAxis => YAxis2;

        internal System.Drawing.Color FigureBackground { get; private set; } = System.Drawing.Color.White;

        internal System.Drawing.Color DataBackground { get; private set; } = System.Drawing.Color.White;

        internal IReadOnlyList<BarPlot> Bars => _bars;

        /// <summary>
        /// Number of bar groups the last AddBarGroups laid out.
        /// </summary>
        internal int GroupCount { get; private set; }

        public void Style(System.Drawing.Color? figureBackground = null, System.Drawing.Color? dataBackground = null,
            System.Drawing.Color? grid = null, System.Drawing.Color? tick = null, System.Drawing.Color? axisLabel = null,
            System.Drawing.Color? titleLabel = null, string tickFont = null, string axisFont = null)
        {
            if (figureBackground.HasValue)
                FigureBackground = figureBackground.Value;
            if (dataBackground.HasValue)
                DataBackground = dataBackground.Value;
        }

        /// <summary>
        /// Removes the series; the styles of the plot and its axes stay.
        /// </summary>
        public void Clear()
        {
            _bars.Clear();
            GroupCount = 0;
        }

        /// <summary>
        /// Adds one BarPlot per series label. Group g spans x from g to g + 0.8, shared by the
        /// series side by side, so the integer part of an x within a group is its index.
        /// </summary>
        public BarPlot[] AddBarGroups(string[] groupLabels, string[] seriesLabels, double[][] ys, double[][] yErr = null)
        {
            int seriesCount = seriesLabels.Length;
            int groupCount = groupLabels.Length;
            double slot = 0.8 / seriesCount;
            BarPlot[] result = new BarPlot[seriesCount];
            for (int s = 0; s < seriesCount; s++)
            {
                double[] positions = new double[groupCount];
                double[] values = new double[groupCount];
                for (int g = 0; g < groupCount; g++)
                {
                    positions[g] = g + slot * (s + 0.5);
                    values[g] = g < ys[s].Length ? ys[s][g] : 0;
                }
                result[s] = new BarPlot(seriesLabels[s], positions, values, slot * 0.9);
                _bars.Add(result[s]);
            }
            GroupCount = groupCount;
            return result;
        }

        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null, int xAxisIndex = 0, int yAxisIndex = 0)
        {
            Axis x = xAxisIndex == 0 ? XAxis : XAxis2;
            Axis y = yAxisIndex == 0 ? YAxis : YAxis2;
            if (xMin.HasValue)
                x.Min = xMin;
            if (xMax.HasValue)
                x.Max = xMax;
            if (yMin.HasValue)
                y.Min = yMin;
            if (yMax.HasValue)
                y.Max = yMax;
        }

        /// <summary>
        /// The x range shown: the set limits, else the bar groups with a margin of 0.1.
        /// </summary>
        internal void GetXRange(int xAxisIndex, out double min, out double max)
        {
            Axis axis = xAxisIndex == 0 ? XAxis : XAxis2;
            min = axis.Min ?? -0.1;
            max = axis.Max ?? (GroupCount > 0 ? GroupCount - 0.1 : 1);
        }

        /// <summary>
        /// The y range shown: the set limits, else 0 up to a tenth above the highest bar on that
        /// axis.
        /// </summary>
        internal void GetYRange(int yAxisIndex, out double min, out double max)
        {
            Axis axis = yAxisIndex == 0 ? YAxis : YAxis2;
            double highest = 0;
            foreach (BarPlot bar in _bars)
            {
                if (bar.YAxisIndex != yAxisIndex)
                    continue;
                foreach (double value in bar.Values)
                {
                    if (value > highest)
                        highest = value;
                }
            }
            min = axis.Min ?? 0;
            max = axis.Max ?? (highest > 0 ? highest * 1.1 : 1);
            if (max <= min)
                max = min + 1;
        }
    }
}
