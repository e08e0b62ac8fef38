/*
 * Code-behind for a time chart control with two data series, download and upload, plus a title.
 * The constructor sets the control as its own DataContext, so its markup binds straight to these
 * properties. Each collection is created on its first read, and assigning a new collection or
 * title raises PropertyChanged.
 */
using NLClientApp.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Visifire.Charts;

namespace NLClientApp.Stats
{
    /// <summary>
    /// Interaction logic for StatsTimeChart.xaml
    /// </summary>
    public partial class StatsTimeChart : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private string _title = null;
        private ObservableCollection<StatsChartDataPointValue> _valuesDL = null;
        private ObservableCollection<StatsChartDataPointValue> _valuesUL = null;
        public StatsTimeChart()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public ObservableCollection<StatsChartDataPointValue> ValuesUL
        {
            get
            {
                // Creating the collection here raises no event; a binding that read the getter
                // already holds this same collection.
                if (_valuesUL == null)
                    _valuesUL = new ObservableCollection<StatsChartDataPointValue>();

                return _valuesUL;
            }
            set
            {
                // Replacing the collection notifies bindings; items added to either series are
                // reported by the collection itself.
                _valuesUL = value;
                RaisePropertyChanged("ValuesUL");
            }
        }
        public ObservableCollection<StatsChartDataPointValue> ValuesDL
        {
            get
            {
                // Uses the same create-on-first-read approach as the upload series, kept separate
                // so each series has its own collection.
                if (_valuesDL == null)
                    _valuesDL = new ObservableCollection<StatsChartDataPointValue>();

                return _valuesDL;
            }
            set
            {
                _valuesDL = value;
                RaisePropertyChanged("ValuesDL");
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
