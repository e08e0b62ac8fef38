/*
 * Supplies the style, time-window and stream choices that ChartControl uses as its DataContext.
 * The constructor fills three observable lists, each created lazily by its getter, so the Add
 * calls never hit null. Setters replace a whole list and raise PropertyChanged for it.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using NLClientApp.TrafficChart2;

namespace NLClientApp.Chart
{
    public class ChartVM : INotifyPropertyChanged
    {
        public ChartVM()
        {
            // The lists offer only part of the values: ColumnStacked, sec20 and min20 are handled
            // by their types but are not listed here.
            StyleList.Add(new ChartStyle(ChartStyleType.Line));
            StyleList.Add(new ChartStyle(ChartStyleType.Column));
            StyleList.Add(new ChartStyle(ChartStyleType.Spline));

            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min1));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min5));
            TimePeriodList.Add(new ChartTimePeriod(ChartTimePeriodType.min10));

            StreamList.Add(new ChartStream(ChartStreamType.Both));
            StreamList.Add(new ChartStream(ChartStreamType.Down));
            StreamList.Add(new ChartStream(ChartStreamType.Up));
        }

        ObservableCollection<ChartTimePeriod> _timePeriodList;
        ObservableCollection<ChartStyle> _styleList;
        ObservableCollection<ChartStream> _streamList;

        /// <summary>
        /// Reading never returns null: assigning null is allowed, and the next read replaces it
        /// with a new empty list.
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
                _timePeriodList = value; RaisePropertyChanged("TimePeriodList");
            }
        }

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
                _styleList = value; RaisePropertyChanged("StyleList");
            }
        }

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
                _streamList = value; RaisePropertyChanged("StreamList");
            }
        }
        // INotifyPropertyChanged wrapper
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
