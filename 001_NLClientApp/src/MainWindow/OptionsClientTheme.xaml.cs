/*
 * Builds the theme options page: three accent choices, a custom title bar switch and a font
 * scaling percentage. The primary list holds only base accents, led by a made-up "System Default"
 * entry coloured like the dark or white accent that matches the system theme. The secondary list
 * holds all accents except the current primary, and UpdateAccentLists rebuilds it whenever Accent1
 * changes. Font scaling is kept as a whole percent and turned back into a factor when saved. When
 * the page has a change, OnPriorSaved pushes the accents and the title bar setting to ThemeManager
 * and MainWindowSettings and saves settings at once.
 */
using Locktime.Wpf.Controls;
using Locktime.Wpf.Theming;
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Interaction logic for OptionsClientTheme.xaml
    /// </summary>
    public partial class OptionsClientTheme : UserControl
    {
        public OptionsClientTheme()
        {
            this.DataContext = new OptionsClientThemeVM();
            InitializeComponent();
        }
    }

    public class OptionsClientThemeVM : NLClientApp.Core.Options.OptionsPageVM, INotifyPropertyChanged
    {
        public class FontScalingOptionItem
        {
            public string Name { get; set; }
            public int Value { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Offers 100% to 150% in steps of 10. Each Value matches the whole percent kept by
        /// _fontScalingFactor.
        /// </summary>
        public List<FontScalingOptionItem> FontScalingFactors { get; protected set; }

        NLClientApp.Core.Options.OptionsValue<string> _accent1Id, _accent2Id, _accent3Id;
        NLClientApp.Core.Options.OptionsValue<bool> _customTitleBarEnabled;
        NLClientApp.Core.Options.OptionsValue<int> _fontScalingFactor;

        List<AccentListItem> _accents1;
        ObservableCollection<AccentListItem> _accents2;

        public IEnumerable<AccentListItem> Accents1 => _accents1;
        public ObservableCollection<AccentListItem> Accents2 => _accents2;

        public event PropertyChangedEventHandler PropertyChanged;

        // Temporarly removed item from _accents2 due to combobox bug
        AccentListItem _removedItem;


        public OptionsClientThemeVM()
        {
            {
                var tmp = ThemeManager.Instance.GetAccentList();
                _accents1 = tmp.Where(x => x.IsBase).ToList();
                _accents2 = new ObservableCollection<AccentListItem>(tmp);
                // The colours for System Default follow the system's dark or light theme. If that
                // accent is not in the list, no System Default entry is added.
                string defAccentName = WindowEx.IsSystemDarkTheme ? "DarkAccent" : "WhiteAccent";
                var defAccent = tmp.FirstOrDefault(x => x.Id == defAccentName);
                if(defAccent != null)
                {
                    // This entry only borrows colours. Its Id SystemDefaultAccent is what Accent1
                    // holds and saves when it is chosen.
                    _accents1.Insert(0, new AccentListItem() { Id = "SystemDefaultAccent", Name = "System Default", BgColor = defAccent.BgColor, FgColor = defAccent.FgColor });
                }

                _accent1Id = this.RegisterValue<string>(MainWindowSettings.Default.Accent1);
                // Accents 2 and 3 start from the names ThemeManager currently holds, not from
                // MainWindowSettings. A missing or non-string name gives null, which
                // UpdateAccentLists replaces with the first secondary entry.
                _accent2Id = this.RegisterValue<string>(ThemeManager.Instance.AltAccent1["AccentName"] as string);
                _accent3Id = this.RegisterValue<string>(ThemeManager.Instance.AltAccent2["AccentName"] as string);

                _customTitleBarEnabled = this.RegisterValue(MainWindowSettings.Default.CustomTitleBarEnabled);

                // Kept as a whole percent so it matches FontScalingOptionItem.Value; a factor of
                // 1.5 registers as 150. On save, 130 becomes 1.3, which is both stored and applied
                // through ThemeManager.
                _fontScalingFactor = this.RegisterValue((int)(MainWindowSettings.Default.FontScalingFactor*100), value=>
                {
                    double v = value / 100.0;
                    MainWindowSettings.Default.FontScalingFactor = v;
                    ThemeManager.Instance.SetFontScalingFactor(v);
                });
                FontScalingFactors = Enumerable.Range(0, 6).Select(x => new FontScalingOptionItem() { Value = 100 + (x * 10), Name = string.Format("{0}%", 100 + (x * 10)) }).ToList();

            }
            
            UpdateAccentLists();
        }

        private void UpdateAccentLists()
        {
            // The accent removed on the previous call goes back into the secondary list first, at
            // the index it has in _accents1.
            if (_removedItem != null)
            {
                var index = _accents1.IndexOf(_removedItem);
                _accents2.Insert(index, _removedItem);
                _removedItem = null;
            }

            // The primary accent is taken out of the secondary list so it cannot be picked there
            // as well. _removedItem keeps it for the next call.
            _removedItem = _accents2.FirstOrDefault(x => x.Id == _accent1Id.Value);
            if (_removedItem != null)
            {
                _accents2.Remove(_removedItem);
            }
            // An unset secondary accent defaults to the first remaining entry. The change is
            // raised by hand because the value is written to the field, not through the property.
            if(_accent2Id.Value == null && _accents2.Any())
            {
                _accent2Id.Value = _accents2.First().Id;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Accent2)));
            }

            if(_accent3Id.Value == null && _accents2.Any())
            {
                _accent3Id.Value = _accents2.First().Id;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Accent3)));
            }
        }

        public override void OnPriorSaved()
        {
            // Nothing is applied or saved when the page has no change.
            if(HasChange)
            {
                // Accents go to ThemeManager first, then into the settings. The main window's
                // UpdateSettings runs before the title bar value is set, and Save is called
                // directly.
                ThemeManager.Instance.SetAccent(_accent1Id.Value, _accent2Id.Value, _accent3Id.Value);
                MainWindowSettings.Default.Accent1 = _accent1Id.Value;
                MainWindowSettings.Default.Accent2 = _accent2Id.Value;
                MainWindowSettings.Default.Accent3 = _accent3Id.Value;
                MainWindow.Current.UpdateSettings();

                MainWindowSettings.Default.CustomTitleBarEnabled = _customTitleBarEnabled.Value;
            
                NLSettings.Default.Save();
                WindowEx.SetCustomTitleBarEnabledDefaultValue(_customTitleBarEnabled.Value);
            }
        }
        
        /// <summary>
        /// Setting Accent1 rebuilds the secondary list so it again excludes the new primary.
        /// </summary>
        public string Accent1 { get => _accent1Id.Value; set { _accent1Id.Value = value; UpdateAccentLists(); } }
        public string Accent2 { get => _accent2Id.Value; set { _accent2Id.Value = value; } }
        public string Accent3 { get => _accent3Id.Value; set { _accent3Id.Value = value; } }

        public bool CustomTitleBarEnabled { get => _customTitleBarEnabled.Value; set { _customTitleBarEnabled.Value = value; } }
        public int FontScalingFactor { get => _fontScalingFactor.Value; set { _fontScalingFactor.Value = value; } }
    }
}
