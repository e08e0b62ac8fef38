/*
 * Backs the activity options page by registering each editable setting through RegisterValue as an
 * OptionsValue paired with a callback that writes the chosen value back to the settings.
 * OptionsClientActivityVM builds one OptionsColumnInfoVM per ActivityColumnId, and each of those
 * registers its own values with the parent page. Byte unit callbacks set HasColumnInfoChange,
 * which OnAfterSaved reads to raise ColumnInfoChanged on the settings.
 */
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using NLClientApp.Core.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NLClientApp.Core.ViewModels;
using MarkupExtensions = NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Activity
{
    public class OptionsClientActivityVM : OptionsPageVM
    {
        OptionsValue<bool> _autoRefresh;
        public List<ValHighlighterType> ValHighlighters { get; }

        public bool HasColumnInfoChange = false;

        List<OptionsColumnInfoVM> _columns;

        ActivitySettings _settings;
        public ActivitySettings Settings
        {
            get { return _settings; }
        }

        public OptionsClientActivityVM(ActivitySettings settings)
        {
            _columns = new List<OptionsColumnInfoVM>();

            // With no settings given, ActivitySettings.Default is used, which loads or creates the
            // shared instance.
            _settings = settings ?? ActivitySettings.Default;
            _autoRefresh = RegisterValue(GeneralSettings.Default.AutoRefresh, x => GeneralSettings.Default.AutoRefresh = x);

            // Column infos come from the active profile at construction; an id missing from it
            // makes GetColumnInfo return null, which OptionsColumnInfoVM rejects with
            // ArgumentNullException.
            foreach (ActivityColumnId id in System.Enum.GetValues(typeof(ActivityColumnId)))
            {
                var cinfo = new OptionsColumnInfoVM(this, _settings.GetColumnInfo(id));
                _columns.Add(cinfo);
            }

            ValHighlighters = Enum.GetValues(typeof(ValHighlighterType)).Cast<ValHighlighterType>().ToList();
            // Both highlighter values read from and write to ActivitySettings.Default rather than
            // _settings.
            _inValHighlighter = RegisterValue(ActivitySettings.Default.InHighlighterType, x => ActivitySettings.Default.InHighlighterType = x);
            _outValHighlighter = RegisterValue(ActivitySettings.Default.OutHighlighterType, x => ActivitySettings.Default.OutHighlighterType = x);
        }

        public IEnumerable<OptionsColumnInfoVM> Columns
        {
            get { return _columns; }
        }

        public bool AutoRefresh
        {
            get { return _autoRefresh.Value; }
            set { _autoRefresh.Value = value; }
        }

        OptionsValue<ValHighlighterType> _inValHighlighter;
        public ValHighlighterType InValHighlighter
        {
            get { return _inValHighlighter.Value; }
            set { _inValHighlighter.Value = value; }
        }

        OptionsValue<ValHighlighterType> _outValHighlighter;
        public ValHighlighterType OutValHighlighter
        {
            get { return _outValHighlighter.Value; }
            set { _outValHighlighter.Value = value; }
        }

        /// <summary>
        /// ColumnInfoChanged is raised only when a byte units callback has set HasColumnInfoChange.
        /// </summary>
        public override void OnAfterSaved()
        {
            if (HasColumnInfoChange)
            {
                _settings.OnColumnInfoChanged();
            }
        }
    }

    /// <summary>
    /// Exposes one ActivityColumnInfo to the options page with its localized name, enabled state,
    /// the shared app name type and, for byte columns, a list of unit choices.
    /// </summary>
    public class OptionsColumnInfoVM
    {
        OptionsClientActivityVM _options;
        ActivityColumnInfo _info;

        string _name;
        public ActivityColumnInfo ColumnInfo
        {
            get { return _info; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsSupported { get; set; } = true;

        public Dictionary<AppNameType, string> AppNameTypes { get; protected set; } = new Dictionary<AppNameType, string>();

        OptionsValue<AppNameType> _appNameType;

        OptionsValue<bool> _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled.Value; }
            set { _isEnabled.Value = value; }
        }

        public AppNameType AppNameType
        {
            get { return _appNameType.Value; }
            set { _appNameType.Value = value; }
        }

        List<UnitsItem> _byteUnitsList;
        OptionsValue<UnitsItem> _byteUnits;
        public IEnumerable<object> ByteUnitsList
        {
            get { return _byteUnitsList; }
        }

        public UnitsItem ByteUnits
        {
            get { return _byteUnits.Value; }
            set { _byteUnits.Value = value; }
        }

        public OptionsColumnInfoVM(OptionsClientActivityVM options, ActivityColumnInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            _options = options;
            _info = info;
            _name = MarkupExtensions.LangExtension.GetString("ActivityCol" + info.Name);

            // Switching a column updates its ActivityColumnInfo and raises ColumnEnabledMapChange
            // so listeners re-read which columns are shown.
            _isEnabled = options.RegisterValue(info.IsEnabled, x =>
            {
                info.IsEnabled = x;
                options.Settings.OnColumnEnabledMapChange();
            });
            // Every column view model registers the same shared AppNameType setting, not one per
            // column.
            _appNameType = options.RegisterValue(options.Settings.AppNameType, x => options.Settings.AppNameType = x);

            // Starts as null, and AddToUnitsList below sets the item matching the current
            // settings. The callback copies source and units into the column's ByteUnitsSettings
            // and flags the page for OnAfterSaved.
            _byteUnits = options.RegisterValue<UnitsItem>(null, x =>
            {
                _info.ByteUnitsSettings.UnitsSource = x.UnitsSource;
                _info.ByteUnitsSettings.Units = x.Units;
                _options.HasColumnInfoChange = true;
            });

            foreach (AppNameType item in Enum.GetValues(typeof(AppNameType)).Cast<AppNameType>())
            {
                AppNameTypes[item] = MarkupExtensions.LangExtension.GetString("AppNameType" + Enum.GetName(typeof(AppNameType), item));
            }

            // Only columns with ByteUnitsSettings get a list; for others ByteUnitsList stays null
            // and the template selector shows no unit choice.
            if (info.ByteUnitsSettings != null)
            {
                _byteUnitsList = new List<UnitsItem>();
                // The three automatic choices come first, then one Custom entry for each ByteUnits
                // value in enum order.
                AddToUnitsList(new UnitsItem() { Name = MarkupExtensions.LangExtension.GetString("UnitsDefault"), UnitsSource = ByteUnitsSource.Default });
                AddToUnitsList(new UnitsItem() { Name = MarkupExtensions.LangExtension.GetString("UnitsAutoBit"), UnitsSource = ByteUnitsSource.AutoBits });
                AddToUnitsList(new UnitsItem() { Name = MarkupExtensions.LangExtension.GetString("UnitsAutoByte"), UnitsSource = ByteUnitsSource.AutoBytes });

                foreach (ByteUnits unit in Enum.GetValues(typeof(ByteUnits)))
                {
                    AddToUnitsList(new UnitsItem()
                    {
                        Units = unit,
                        Name = MarkupExtensions.ByteUnitsToStringConverter.Convert(unit),
                        UnitsSource = ByteUnitsSource.Custom
                    });
                }
            }

            // A column is marked unsupported only when an active client exists and the column has
            // a CheckLicense delegate that rejects that client's license.
            if (MainVM.Current.ActiveClient != null && info.CheckLicense != null)
                IsSupported = info.CheckLicense(MainVM.Current.ActiveClient.Model.License);
        }

        /// <summary>
        /// Marks the item matching the stored settings as current: the source must match, and for
        /// Custom the unit must match too. With stored Custom and a given unit only that unit's
        /// entry matches, while with AutoBits the AutoBits entry matches whatever its Units holds.
        /// </summary>
        private void AddToUnitsList(UnitsItem item)
        {
            _byteUnitsList.Add(item);
            if (item.UnitsSource == _info.ByteUnitsSettings.UnitsSource)
                if (item.UnitsSource != ByteUnitsSource.Custom || item.Units == _info.ByteUnitsSettings.Units)
                    _byteUnits.Value = item;
        }

        public class UnitsItem : IComparable
        {
            public ByteUnitsSource UnitsSource { get; set; }
            public ByteUnits Units { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Returns 0 only for the very same instance and -1 for any other object, so only
            /// identity counts as equal.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (this != obj)
                    return -1;
                return 0;
            }
        }
    }
}
