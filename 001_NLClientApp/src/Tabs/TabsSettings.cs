/*
 * Tab settings kept as a lazily created singleton. The first read of Default loads the object from
 * NLSettings under "TabsSettings", or creates a new one and stores it there, and then Init
 * rebuilds the map of tabbed modules. SelectedTabIndex raises change notifications. TabbedModules
 * maps the enabled module ids to the current view model's plugin registrations.
 */
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Tabs
{
    [Serializable]
    public class TabsSettings : System.ComponentModel.INotifyPropertyChanged
    {
        #region Default

        public static TabsSettings _default;
        public static TabsSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<TabsSettings>("TabsSettings", null);
                    if (_default == null)
                    {
                        _default = new TabsSettings();
                        NLSettings.Default.SetValue("TabsSettings", _default);
                    }
                    // Init runs for both loaded and new instances, so any saved module map is
                    // replaced by the fixed list below.
                    _default.Init();
                }

                return _default;
            }
        }

        void Init()
        {
            // A newly constructed instance has no map yet, because the field has no initializer.
            if (_moduleTabbedMap == null)
                _moduleTabbedMap = new BoolMap<string>();
            // Clearing first makes the seven entries below the whole map, whatever was loaded.
            _moduleTabbedMap.Clear();

            _moduleTabbedMap["Activity"] = true;
            _moduleTabbedMap["Filters"] = true;
            _moduleTabbedMap["Applications"] = true;
            _moduleTabbedMap["Networks"] = true;
            _moduleTabbedMap["Rules"] = true;
            _moduleTabbedMap["Blocker"] = true;
            _moduleTabbedMap["Priorities"] = true;

        }

        #endregion

        #region Public Properties

        int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // Assigning the index it already holds raises no PropertyChanged.
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    OnPropertyChanged(SelectedTabIndexPropertyName);
                }
            }
        }

        #region INotifyPropertyChanged Implemenetation

        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not saved
        /// with the settings.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        #endregion

        #region PropertyNames

        public const string SelectedTabIndexPropertyName = "SelectedTabIndex";

        #endregion

        #endregion

        #region Public Properties

        BoolMap<string> _moduleTabbedMap;

        public IEnumerable<PluginRegistration> TabbedModules
        {
            get
            {
                // The query is deferred, so registrations are looked up again on each enumeration.
                // An id with no matching registration yields a null element instead of being
                // skipped.
                return _moduleTabbedMap.Where(x => x.Value).Select(x => NLClientVM.Current.PluginRegistrations.FirstOrDefault(reg => reg.Id == x.Key));
            }
        }

        #endregion
    }
}
