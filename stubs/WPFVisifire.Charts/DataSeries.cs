// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. A series of a chart: its points come either from DataPoints (set in
// code) or from the items of DataSource, read through DataMappings. It is an element of the
// chart's logical tree, so that DataSource can be bound against the chart's DataContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace Visifire.Charts
{
    public class DataSeries : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(DataSeries), new PropertyMetadata(null, OnDataSourceChanged));

        private DataPointCollection _dataPoints;
        private bool _enabled = true;
        private AxisTypes _axisYType = AxisTypes.Primary;
        private RenderAs _renderAs = RenderAs.Column;

        public DataSeries()
        {
            DataMappings = new Collection<DataMapping>();
        }

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public Collection<DataMapping> DataMappings { get; }

        public DataPointCollection DataPoints
        {
            get { return _dataPoints; }
            set
            {
                _dataPoints = value;
                Redraw();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                Redraw();
            }
        }

        public AxisTypes AxisYType
        {
            get { return _axisYType; }
            set
            {
                _axisYType = value;
                Redraw();
            }
        }

        public RenderAs RenderAs
        {
            get { return _renderAs; }
            set
            {
                _renderAs = value;
                Redraw();
            }
        }

        /// <summary>
        /// The points to draw: the DataSource items mapped to points when a source is bound,
        /// otherwise DataPoints.
        /// </summary>
        internal List<LightDataPoint> GetPoints()
        {
            List<LightDataPoint> points = new List<LightDataPoint>();
            IEnumerable source = DataSource;
            if (source == null)
            {
                if (_dataPoints != null)
                    points.AddRange(_dataPoints);
                return points;
            }

            // This stub reads only the YValue and AxisXLabel mappings; Visifire also maps other
            // members such as XValue, which are ignored here.
            string yPath = GetPath("YValue");
            string labelPath = GetPath("AxisXLabel");
            foreach (object item in source)
            {
                LightDataPoint point = item as LightDataPoint;
                if (point == null)
                {
                    point = new LightDataPoint();
                    object y = ReadPath(item, yPath);
                    if (y != null)
                        point.YValue = Convert.ToDouble(y, CultureInfo.InvariantCulture);
                    object label = ReadPath(item, labelPath);
                    if (label != null)
                        point.AxisXLabel = label.ToString();
                }
                points.Add(point);
            }
            return points;
        }

        private string GetPath(string memberName)
        {
            foreach (DataMapping mapping in DataMappings)
            {
                if (mapping.MemberName == memberName)
                    return mapping.Path;
            }
            return null;
        }

        /// <summary>
        /// Follows a property path such as "YValue" or "Value.Label" on an item; null when any
        /// step is missing.
        /// </summary>
        private static object ReadPath(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            object value = item;
            foreach (string name in path.Split('.'))
            {
                if (value == null)
                    return null;

                PropertyInfo property = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    return null;

                value = property.GetValue(value);
            }
            return value;
        }

        private void Redraw()
        {
            Chart chart = Parent as Chart;
            if (chart != null)
                chart.InvalidateVisual();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSeries series = (DataSeries)d;
            INotifyCollectionChanged oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
                oldSource.CollectionChanged -= series.OnSourceCollectionChanged;

            INotifyCollectionChanged newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
                newSource.CollectionChanged += series.OnSourceCollectionChanged;

            series.Redraw();
        }
    }
}
