/*
 * Supplies the chart options page. ChartStream wraps a stream direction with a fixed short name
 * and a localized long name for display. OptionsClientChartVM registers each of the four
 * ChartSettings.Default values with RegisterValue, passing its current value and a lambda that
 * assigns the edited value back to Default, and fills three choice lists: three styles, four time
 * periods and three stream directions. Its properties read and write those registered values, so
 * registration in the constructor must come before any of them is used.
 */
using System;
using System.Text;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using System.Collections.ObjectModel;
using NLClientApp.Chart;

namespace NLClientApp.TrafficChart2
{
    /// <summary>
    /// The type is fixed by the constructor and has no setter, so an instance never changes.
    /// </summary>
    public class ChartStream
    {
        ChartStreamType _type;
        public ChartStream(ChartStreamType type= ChartStreamType.Both)
        {
           _type = type;      
        }

        public ChartStreamType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Untranslated names; any type outside the four handled cases yields "UnknownType".
        /// </summary>
        public string ShortName
        {
            get
            {
                switch (_type)
                {
                    case ChartStreamType.Both:
                        return "Both";
                    case ChartStreamType.Down:
                        return "Down";
                    case ChartStreamType.Up:
                        return "Up";
                    case ChartStreamType.None:
                        return "None";
                }

                return "UnknownType";
            }
        }

        public string LongName
        {
            // Looks up a language string for each type; the fallback stays untranslated.
            get
            {
                switch (_type)
                {
                    case ChartStreamType.Both:
                        return LangExtension.GetString("TrafficChartStreamDLAndUL");
                    case ChartStreamType.Down:
                        return LangExtension.GetString("TrafficChartStreamDL");
                    case ChartStreamType.Up:
                        return LangExtension.GetString("TrafficChartStreamUL");
                    case ChartStreamType.None:
                        return LangExtension.GetString("TrafficChartStreamNone");
                }

                return "UnknownType";
            }
        }
    }

    public class OptionsClientChartVM : OptionsPageVM
    {
        OptionsValue<ChartStyleType> _styleType;
        OptionsValue<ChartTimePeriodType> _timePerType;
        OptionsValue<ChartStreamType> _streamType;
        OptionsValue<bool> _singleAxis;
        ObservableCollection<ChartTimePeriod> _timePeriodList;
        ObservableCollection<ChartStyle> _styleList;
        ObservableCollection<ChartStream> _streamList;

        /// <summary>
        /// These read the fields without null checks, relying on the constructor having assigned
        /// them.
        /// </summary>
        public ChartStyleType StyleType
        {
            get { return _styleType.Value; }
            set { _styleType.Value = value;  }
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

        public OptionsClientChartVM()
        {
            _styleType = RegisterValue(ChartSettings.Default.StyleType, x => ChartSettings.Default.StyleType = x);
            _timePerType = RegisterValue(ChartSettings.Default.TimePerType, x => ChartSettings.Default.TimePerType = x);
            _streamType = RegisterValue(ChartSettings.Default.StreamType, x => ChartSettings.Default.StreamType = x);
            _singleAxis = RegisterValue(ChartSettings.Default.SingleYAxis, x => ChartSettings.Default.SingleYAxis = x);

            // The lists are reached through their lazy getters, which create each collection on
            // first use.
            StyleList.Add(new ChartStyle(ChartStyleType.Line));
            StyleList.Add(new ChartStyle(ChartStyleType.Column));
            StyleList.Add(new ChartStyle(ChartStyleType.Spline));

            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min1));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min5));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min10));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min20));

            // ChartStreamType.None is not offered, so only one or both directions can be picked
            // here.
            StreamList.Add(new ChartStream(ChartStreamType.Both));
            StreamList.Add(new ChartStream(ChartStreamType.Down));
            StreamList.Add(new ChartStream(ChartStreamType.Up));
        }

        /// <summary>
        /// Created on first read; the setter swaps in another collection without raising any change
        /// notification.
        /// </summary>
        public ObservableCollection<ChartTimePeriod> TimePeriodList
        {
            get
            {
                if (_timePeriodList == null)
                    _timePeriodList = new ObservableCollection<ChartTimePeriod>();
                return _timePeriodList;
            }
            set
            {
                _timePeriodList = value;
            }
        }

        /// <summary>
        /// Same lazy creation as TimePeriodList, with a setter that raises no notification.
        /// </summary>
        public ObservableCollection<ChartStyle> StyleList
        {
            get
            {
                if (_styleList == null)
                    _styleList = new ObservableCollection<ChartStyle>();
                return _styleList;
            }
            set
            {
                _styleList = value;
            }
        }

        /// <summary>
        /// Same lazy creation as TimePeriodList; replacing it is not announced to bindings.
        /// </summary>
        public ObservableCollection<ChartStream> StreamList
        {
            get
            {
                if (_streamList == null)
                    _streamList = new ObservableCollection<ChartStream>();
                return _streamList;
            }
            set
            {
                _streamList = value;
            }
        }
    }
}
