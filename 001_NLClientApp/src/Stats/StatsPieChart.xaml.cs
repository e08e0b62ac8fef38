/*
 * Code-behind for a pie chart control that binds to itself. The constructor makes the control its
 * own DataContext, so bindings in its markup read Values and Title directly, and replacing either
 * one raises PropertyChanged.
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
    /// Interaction logic for StatsPieChart.xaml
    /// </summary>
    public partial class StatsPieChart : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private string _title = null;
        private ObservableCollection<StatsChartDataPointValue> _values = null;
        public ObservableCollection<StatsChartDataPointValue> Values
        {
            get
            {
                // The collection is created on first read, so a caller always gets one to fill.
                // Creating it here raises no change event.
                if (_values == null) 
                    _values = new ObservableCollection<StatsChartDataPointValue>();

                return _values;
            }
            set
            {
                // Swapping in a new collection is announced here; adds and removes within a
                // collection are announced by the collection itself.
                _values = value;
                RaisePropertyChanged("Values");   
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
        public StatsPieChart()
        {
            InitializeComponent();
            this.DataContext = this;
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
