/*
 * Holds the export dialog's choices: a target folder, six flags that pick which statistics to
 * export, and three options for time data. Each flag setter acts only on a real change and then
 * raises notifications for the flag itself and for AnyDataSelected, so a bound control can follow
 * whether anything is selected. SavePath notifies on every assignment, while the three time
 * options are plain properties that raise nothing.
 */
using System.ComponentModel;

namespace NLClientApp.Stats
{
    public class ExportSelectorVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing folder for SavePath; null until set, which the export dialog treats as a cue to
        /// default to the desktop.
        /// </summary>
        string _savePath;

        bool _expTimeStats;
        bool _expAppStats;
        bool _expIpStats;
        bool _expPortStats;
        bool _expCountryStats;
        bool _expUserStats;

        public string SavePath
        {
            get
            {
                return _savePath;
            }
            set
            {
                _savePath = value;
                // Raised even when the same path is assigned again, unlike the flag setters below.
                OnPropertyChanged("SavePath");
            }
        }

        public bool ExpTimeStats
        {
            get
            {
                return _expTimeStats;
            }
            set
            {
                if(_expTimeStats != value)
                {
                    _expTimeStats = value;
                    OnPropertyChanged("ExpTimeStats");
                    // AnyDataSelected has no setter of its own, so each flag must announce it;
                    // without this the derived value would look stale to bindings.
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }
        /// <summary>
        /// These start as true; none of the three time options raises change notification, so code
        /// that changes them later will not refresh the view.
        /// </summary>
        public bool TimeDataIn { get; set; } = true;
        public bool TimeDataOut { get; set; } = true;
        public bool TimeLongFormat { get; set; }

        public bool ExpAppStats
        {
            get
            {
                return _expAppStats;
            }
            set
            {
                if(_expAppStats != value)
                {
                    _expAppStats = value;
                    OnPropertyChanged("ExpAppStats");
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }
        public bool ExpIpStats
        {
            get
            {
                return _expIpStats;
            }
            set
            {
                if (_expIpStats != value)
                {
                    _expIpStats = value;
                    OnPropertyChanged("ExpIpStats");
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }
        public bool ExpPortStats
        {
            get
            {
                return _expPortStats;
            }
            set
            {
                if (_expPortStats != value)
                {
                    _expPortStats = value;
                    OnPropertyChanged("ExpPortStats");
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }
        public bool ExpCountryStats
        {
            get
            {
                return _expCountryStats;
            }
            set
            {
                if (_expCountryStats != value)
                {
                    _expCountryStats = value;
                    OnPropertyChanged("ExpCountryStats");
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }
        public bool ExpUserStats
        {
            get
            {
                return _expUserStats;
            }
            set
            {
                if (_expUserStats != value)
                {
                    _expUserStats = value;
                    OnPropertyChanged("ExpUserStats");
                    OnPropertyChanged("AnyDataSelected");
                }
            }
        }

        /// <summary>
        /// True when at least one of the six flags is set. Example: all false gives false; setting
        /// ExpIpStats to true makes it true and raises a notification for it.
        /// </summary>
        public bool AnyDataSelected
        {
            get
            {
                return _expCountryStats || _expPortStats || _expIpStats ||
                    _expAppStats || _expUserStats || _expTimeStats;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscriber the call does nothing; the name passed must match a property name for
        /// bindings to refresh.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
