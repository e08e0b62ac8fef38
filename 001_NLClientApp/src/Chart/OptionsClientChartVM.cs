/*
 * View model for the chart options page. The constructor registers four settings with the base
 * page through RegisterValue, each starting from ChartSettings.Default and given a callback that
 * writes a new value back into that settings object. It then fills three choice lists that a view
 * can bind to. The public properties read and write through the registered wrappers rather than
 * through the settings directly.
 */
using NLClientApp.Core.Options;
using System.Collections.ObjectModel;

namespace NLClientApp.Chart
{
    public class OptionsClientChartVM : OptionsPageVM
    {
        /// <summary>
        /// Wrappers returned by RegisterValue; they stay null until the constructor assigns them,
        /// so the properties below depend on the constructor having run.
        /// </summary>
        OptionsValue<ChartStyleType> _styleType;
        OptionsValue<ChartTimePeriodType> _timePerType;
        OptionsValue<ChartStreamType> _streamType;
        OptionsValue<bool> _singleAxis;

        public ChartStyleType StyleType
        {
            get { return _styleType.Value; }
            set { _styleType.Value = value; }
        }
        public ChartTimePeriodType TimePerType
        {
            get { return _timePerType.Value; }
            set { _timePerType.Value = value; }
        }
        public ChartStreamType StreamType
        {
            get { return _streamType.Value; }
            set { _streamType.Value = value; }
        }
        public bool SingleAxis
        {
            get { return _singleAxis.Value; }
            set { _singleAxis.Value = value; }
        }

        public OptionsClientChartVM() : base()
        {
            // Each call pairs the current stored setting with a callback that saves back to
            // ChartSettings.Default; when that callback fires is decided by RegisterValue.
            _styleType = RegisterValue(ChartSettings.Default.StyleType, x => { ChartSettings.Default.StyleType = x; });
            _timePerType = RegisterValue(ChartSettings.Default.TimePerType, x => { ChartSettings.Default.TimePerType = x; });
            _streamType = RegisterValue(ChartSettings.Default.StreamType, x => { ChartSettings.Default.StreamType = x; });
            // SingleAxis is stored under the settings name SingleYAxis.
            _singleAxis = RegisterValue(ChartSettings.Default.SingleYAxis, x => { ChartSettings.Default.SingleYAxis = x; });

            // The getters create each list on first access, so these Add calls never hit a null
            // collection.
            StyleList.Add(new ChartStyle(ChartStyleType.Line));
            StyleList.Add(new ChartStyle(ChartStyleType.Column));
            StyleList.Add(new ChartStyle(ChartStyleType.Spline));

            // Only three periods are offered (min1, min5, min10), whatever else
            // ChartTimePeriodType may define.
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min1));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min5));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min10));

            StreamList.Add(new ChartStream(ChartStreamType.Both));
            StreamList.Add(new ChartStream(ChartStreamType.Down));
            StreamList.Add(new ChartStream(ChartStreamType.Up));
        }
        #region Time period list
        /// <summary>
        /// Created lazily; if the setter assigns null, the next get returns a new empty collection
        /// rather than null.
        /// </summary>
        ObservableCollection<ChartTimePeriod> _timePeriodList;
        public ObservableCollection<ChartTimePeriod> TimePeriodList
        {
            get
            {
                if (_timePeriodList == null)
                {
                    _timePeriodList = new ObservableCollection<ChartTimePeriod>();
                }
                return _timePeriodList;
            }
            set { _timePeriodList = value; }
        }
        #endregion
        #region Style list
        /// <summary>
        /// Same lazy pattern as the time period list.
        /// </summary>
        ObservableCollection<ChartStyle> _styleList;
        public ObservableCollection<ChartStyle> StyleList
        {
            get
            {
                if (_styleList == null)
                {
                    _styleList = new ObservableCollection<ChartStyle>();
                }
                return _styleList;
            }
            set { _styleList = value; }
        }
        #endregion
        #region Stream list
        /// <summary>
        /// Same lazy pattern; holds the Both, Down and Up choices added in the constructor.
        /// </summary>
        ObservableCollection<ChartStream> _streamList;
        public ObservableCollection<ChartStream> StreamList
        {
            get
            {
                if (_streamList == null)
                {
                    _streamList = new ObservableCollection<ChartStream>();
                }
                return _streamList;
            }
            set { _streamList = value; }
        }
        #endregion
    }
}
