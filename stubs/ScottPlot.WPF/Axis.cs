// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. One axis of a plot; its calls only record the settings.
using System;

namespace ScottPlot.Renderable
{
    public class Axis
    {
        internal Axis(int axisIndex)
        {
            AxisIndex = axisIndex;
        }

        /// <summary>
        /// 0 for the bottom and left axes, 1 for the top and right ones.
        /// </summary>
        public int AxisIndex { get; }

        public bool IsVisible { get; set; } = true;

        internal System.Drawing.Color AxisColor { get; private set; } = System.Drawing.Color.Black;

        internal bool TicksVisible { get; private set; } = true;

        internal bool LineVisible { get; private set; } = true;

        internal bool GridVisible { get; private set; }

        internal System.Drawing.Color GridColor { get; private set; } = System.Drawing.Color.LightGray;

        internal float GridLineWidth { get; private set; } = 1;

        internal float TickFontSize { get; private set; } = 12;

        internal Func<double, string> TickFormatter { get; private set; }

        internal string LabelText { get; private set; }

        internal float LabelSize { get; private set; } = 12;

        /// <summary>
        /// Limits set by Plot.SetAxisLimits; null is left to the data.
        /// </summary>
        internal double? Min { get; set; }

        internal double? Max { get; set; }

        public void MajorGrid(bool? enable = null, System.Drawing.Color? color = null, float? lineWidth = null, bool? dashed = null)
        {
            // Setting a colour or width without saying otherwise shows the grid.
            GridVisible = enable ?? true;
            if (color.HasValue)
                GridColor = color.Value;
            if (lineWidth.HasValue)
                GridLineWidth = lineWidth.Value;
        }

        public void Color(System.Drawing.Color color)
        {
            AxisColor = color;
        }

        public void Ticks(bool enable)
        {
            TicksVisible = enable;
        }

        public void TickLabelStyle(System.Drawing.Color? color = null, string fontName = null, float? fontSize = null, bool? fontBold = null, float? rotation = null)
        {
            if (fontSize.HasValue)
                TickFontSize = fontSize.Value;
        }

        public void Line(bool? visible = null, System.Drawing.Color? color = null, float? width = null)
        {
            if (visible.HasValue)
                LineVisible = visible.Value;
        }

        public void TickLabelFormat(Func<double, string> formatter)
        {
            TickFormatter = formatter;
        }

        public void Label(string label, System.Drawing.Color? color = null, float? size = null, bool? bold = null, string fontName = null)
        {
            LabelText = label;
            if (size.HasValue)
                LabelSize = size.Value;
        }
    }
}
