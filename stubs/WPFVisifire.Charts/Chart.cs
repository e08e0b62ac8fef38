// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. A plain control that holds its titles, axes and series and draws
// them simply: the titles on top, each enabled series as a polyline, area, columns or a pie.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visifire.Charts
{
    public class Chart : Control
    {
        private static readonly Color[] Palette = new Color[]
        {
            Color.FromRgb(0x4C, 0xAF, 0x50),
            Color.FromRgb(0xE5, 0x39, 0x35),
            Color.FromRgb(0x1E, 0x88, 0xE5),
            Color.FromRgb(0xFB, 0x8C, 0x00),
            Color.FromRgb(0x8E, 0x24, 0xAA),
            Color.FromRgb(0x00, 0xAC, 0xC1)
        };

        public Chart()
        {
            Series = new ObservableCollection<DataSeries>();
            AxesX = new ObservableCollection<Axis>();
            AxesY = new ObservableCollection<Axis>();
            Titles = new ObservableCollection<Title>();
            Series.CollectionChanged += OnChildrenChanged;
            Titles.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<DataSeries> Series { get; }

        public ObservableCollection<Axis> AxesX { get; }

        public ObservableCollection<Axis> AxesY { get; }

        public ObservableCollection<Title> Titles { get; }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                List<object> children = new List<object>();
                children.AddRange(Titles);
                children.AddRange(Series);
                return children.GetEnumerator();
            }
        }

        /// <summary>
        /// Titles and series join the logical tree, so that they inherit the DataContext their
        /// bindings read.
        /// </summary>
        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                    RemoveLogicalChild(item);
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                    AddLogicalChild(item);
            }
            InvalidateVisual();
        }

        /// <summary>
        /// This stub draws only the titles and the series: unlike Visifire, it draws no axes, axis
        /// labels or grid lines, never reads AxesX, and of AxesY uses only whether a second axis is
        /// enabled.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Rect bounds = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, bounds);

            double top = 0;
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            foreach (Title title in Titles)
            {
                if (string.IsNullOrEmpty(title.Text))
                    continue;

                FormattedText text = new FormattedText(title.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    typeface, FontSize, Foreground ?? Brushes.Black, pixelsPerDip);
                dc.DrawText(text, new Point(Math.Max(0, (bounds.Width - text.Width) / 2), top));
                top += text.Height;
            }

            Rect plot = new Rect(4, top + 4, Math.Max(0, bounds.Width - 8), Math.Max(0, bounds.Height - top - 8));
            if (plot.Width <= 0 || plot.Height <= 0)
                return;

            // A series on the secondary axis gets its own scale only while that axis is enabled.
            bool secondaryAxis = AxesY.Count > 1 && AxesY[1].Enabled;
            List<List<LightDataPoint>> points = new List<List<LightDataPoint>>();
            double[] maxima = new double[] { 0, 0 };
            foreach (DataSeries series in Series)
            {
                List<LightDataPoint> seriesPoints = series.Enabled ? series.GetPoints() : new List<LightDataPoint>();
                points.Add(seriesPoints);
                int axis = (secondaryAxis && series.AxisYType == AxisTypes.Secondary) ? 1 : 0;
                foreach (LightDataPoint point in seriesPoints)
                    maxima[axis] = Math.Max(maxima[axis], point.YValue);
            }

            for (int i = 0; i < Series.Count; i++)
            {
                DataSeries series = Series[i];
                if (!series.Enabled || points[i].Count == 0)
                    continue;

                if (series.RenderAs == RenderAs.Pie)
                {
                    DrawPie(dc, plot, points[i]);
                    continue;
                }

                int axis = (secondaryAxis && series.AxisYType == AxisTypes.Secondary) ? 1 : 0;
                double max = maxima[axis] > 0 ? maxima[axis] : 1;
                Color color = Palette[i % Palette.Length];
                DrawSeries(dc, plot, points[i], max, series.RenderAs, color);
            }
        }

        private static void DrawSeries(DrawingContext dc, Rect plot, List<LightDataPoint> points, double max, RenderAs renderAs, Color color)
        {
            int count = points.Count;
            Brush fill = new SolidColorBrush(color);
            // Unlike Visifire, which stacks StackedColumn series on top of each other, this stub
            // draws a StackedColumn series as plain side-by-side columns, scaled against the same
            // maximum as Column.
            if (renderAs == RenderAs.Column || renderAs == RenderAs.StackedColumn)
            {
                double slot = plot.Width / count;
                for (int i = 0; i < count; i++)
                {
                    double height = plot.Height * Math.Max(0, points[i].YValue) / max;
                    dc.DrawRectangle(fill, null, new Rect(plot.Left + i * slot + slot * 0.1, plot.Bottom - height, slot * 0.8, height));
                }
                return;
            }

            // Any other RenderAs value is drawn here as a polyline of straight segments, whatever
            // chart type that value names in Visifire.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                bool area = renderAs == RenderAs.Area;
                Point first = PointAt(plot, points, 0, max);
                context.BeginFigure(area ? new Point(first.X, plot.Bottom) : first, area, area);
                if (area)
                    context.LineTo(first, true, false);
                for (int i = 1; i < count; i++)
                    context.LineTo(PointAt(plot, points, i, max), true, false);
                if (area)
                    context.LineTo(new Point(PointAt(plot, points, count - 1, max).X, plot.Bottom), true, false);
            }
            geometry.Freeze();

            if (renderAs == RenderAs.Area)
                dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(0x80, color.R, color.G, color.B)), new Pen(fill, 1), geometry);
            else
                dc.DrawGeometry(null, new Pen(fill, 1.5), geometry);
        }

        private static Point PointAt(Rect plot, List<LightDataPoint> points, int index, double max)
        {
            double x = points.Count == 1 ? plot.Left + plot.Width / 2 : plot.Left + index * plot.Width / (points.Count - 1);
            double y = plot.Bottom - plot.Height * Math.Max(0, points[index].YValue) / max;
            return new Point(x, y);
        }

        private static void DrawPie(DrawingContext dc, Rect plot, List<LightDataPoint> points)
        {
            double total = 0;
            foreach (LightDataPoint point in points)
                total += Math.Max(0, point.YValue);
            if (total <= 0)
                return;

            Point center = new Point(plot.Left + plot.Width / 2, plot.Top + plot.Height / 2);
            double radius = Math.Min(plot.Width, plot.Height) / 2;
            double angle = -Math.PI / 2;
            for (int i = 0; i < points.Count; i++)
            {
                double value = Math.Max(0, points[i].YValue);
                if (value <= 0)
                    continue;

                Brush fill = new SolidColorBrush(Palette[i % Palette.Length]);
                if (value >= total)
                {
                    dc.DrawEllipse(fill, null, center, radius, radius);
                    return;
                }

                double sweep = 2 * Math.PI * value / total;
                Point start = new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
                Point end = new Point(center.X + radius * Math.Cos(angle + sweep), center.Y + radius * Math.Sin(angle + sweep));
                StreamGeometry slice = new StreamGeometry();
                using (StreamGeometryContext context = slice.Open())
                {
                    context.BeginFigure(center, true, true);
                    context.LineTo(start, false, false);
                    context.ArcTo(end, new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise, false, false);
                }
                slice.Freeze();
                dc.DrawGeometry(fill, null, slice);
                angle += sweep;
            }
        }
    }
}
