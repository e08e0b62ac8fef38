// Stand-in for ScottPlot (v4, assembly ScottPlot.WPF), which can't be had here; written from its
// callers. A plain control holding a Plot: Refresh draws its background and bars simply, a left
// click raises LeftClicked, and GetMouseCoordinates turns the mouse position into plot units.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ScottPlot.Plottable;

namespace ScottPlot
{
    public class WpfPlot : System.Windows.Controls.Control
    {
        public WpfPlot()
        {
            Plot = new Plot();
            Configuration = new ScottPlot.Control.Configuration();
        }

        public Plot Plot { get; }

        public ScottPlot.Control.Configuration Configuration { get; }

        public event RoutedEventHandler LeftClicked;

        public void Refresh()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// The mouse position over this control in the units of the given axes.
        /// </summary>
        public (double x, double y) GetMouseCoordinates(int xAxisIndex = 0, int yAxisIndex = 0)
        {
            Point position = Mouse.GetPosition(this);
            double xMin, xMax, yMin, yMax;
            Plot.GetXRange(xAxisIndex, out xMin, out xMax);
            Plot.GetYRange(yAxisIndex, out yMin, out yMax);
            double width = ActualWidth > 0 ? ActualWidth : 1;
            double height = ActualHeight > 0 ? ActualHeight : 1;
            // The whole control is taken as the data area, whereas ScottPlot maps the mouse within
            // the data area inside the axis margins, so results here differ near the edges.
            double x = xMin + position.X / width * (xMax - xMin);
            double y = yMax - position.Y / height * (yMax - yMin);
            return (x, y);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RoutedEventHandler handler = LeftClicked;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Unlike ScottPlot, which also draws axes, ticks, grid lines, labels and values above
        /// bars, this stub draws only the figure background and the bars, stretched over the whole
        /// control.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Rect bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(new SolidColorBrush(ToMedia(Plot.FigureBackground)), null, bounds);
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;

            double xMin, xMax;
            Plot.GetXRange(0, out xMin, out xMax);
            foreach (BarPlot bar in Plot.Bars)
            {
                double yMin, yMax;
                Plot.GetYRange(bar.YAxisIndex, out yMin, out yMax);
                Brush fill = new SolidColorBrush(ToMedia(bar.Color));
                for (int i = 0; i < bar.Values.Length; i++)
                {
                    double left = (bar.Positions[i] - bar.BarWidth / 2 - xMin) / (xMax - xMin) * bounds.Width;
                    double right = (bar.Positions[i] + bar.BarWidth / 2 - xMin) / (xMax - xMin) * bounds.Width;
                    double top = (yMax - Math.Max(bar.Values[i], yMin)) / (yMax - yMin) * bounds.Height;
                    if (right > left && bounds.Height > top)
                        dc.DrawRectangle(fill, null, new Rect(left, top, right - left, bounds.Height - top));
                }
            }
        }

        private static Color ToMedia(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
