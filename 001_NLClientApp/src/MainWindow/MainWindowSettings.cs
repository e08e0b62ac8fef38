/*
 * Holds the main window's saved options (tray behaviour, window placement, accent names, font
 * scale, title bar and layout profiles) as one object stored in NLSettings under the class name.
 * Default loads it on first access. If nothing is saved, it creates and stores a new instance. It
 * then runs Init, which fills missing accents, builds the layout profile list, applies the version
 * 2 module upgrade and clamps the font scale. Changing ShowTrayIcon also reaches the running
 * window through MainWindow.Current.InitTrayIcon.
 */
using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NLClientApp.MainWindow
{
    [Serializable]
    public class MainWindowSettings
    {
        public static MainWindowSettings _default;
        public static MainWindowSettings Default
        {
            get
            {
                // The instance is built only while _default is still null; later reads return the
                // same cached object.
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<MainWindowSettings>(nameof(MainWindowSettings), null);

                    if (_default == null)
                    {
                        _default = new MainWindowSettings();
                        // Default already returns the instance just assigned here, since _default
                        // is no longer null, so nothing is constructed twice.
                        NLSettings.Default.SetValue(nameof(MainWindowSettings), Default); // save new settings
                    }

                    // Runs for loaded and freshly created instances alike.
                    _default.Init();
                }
                return _default;
            }
        }

        private bool _showTrayIcon = true;
        public bool ShowTrayIcon
        {
            get { return _showTrayIcon; }
            set
            {
                // Only a real change rebuilds the tray icon; assigning the current value does
                // nothing.
                if (_showTrayIcon != value)
                {
                    _showTrayIcon = value;
                    MainWindow.Current.InitTrayIcon();
                }
            }
        }

        public bool MinimizeToTray { get; set; }

        public bool CloseToTray { get; set; } = true;


        public WindowState State;
        public double Left;
        public double Top;
        public double Width;
        public double Height;

        /// <summary>
        /// Replaced during Init by the index that LayoutProfile.InitList returns.
        /// </summary>
        public int ActiveLayoutProfileIx { get; set; }

        public string Accent1 { get; set; }

        public string Accent2 { get; set; }

        public string Accent3 { get; set; }

        public double FontScalingFactor { get; set; }

        public bool CustomTitleBarEnabled { get; set; }

        /// <summary>
        /// The main window's docked layout saved before there were layout profiles; the first
        /// profile starts from it.
        /// </summary>
        public Locktime.Wpf.Models.LayoutModel LayoutModel { get; set; }

        private List<LayoutProfile> _layoutProfiles;
        public List<LayoutProfile> LayoutProfiles
        {
            get { return _layoutProfiles; }
        }

        /// <summary>
        /// The profile whose layout the main window shows.
        /// </summary>
        public LayoutProfile ActiveLayoutProfile
        {
            // Valid only after Init, which creates the list and sets ActiveLayoutProfileIx from
            // InitList.
            get { return _layoutProfiles[ActiveLayoutProfileIx]; }
        }

        private void Init()
        {
            // If any one accent is missing, all three are reset together, so saved and default
            // accents are never mixed.
            if (Accent1 == null || Accent2 == null || Accent3 == null)
            {
                Accent1 = "SystemDefaultAccent";
                Accent2 = "LightBlueAccent";
                Accent3 = "LimeAccent";
            }

            InitLayoutProfiles();

            // Runs on every first load while UpgradedToVersion equals 2. Any exception from the
            // upgrade is discarded so loading continues.
            if(NLSettings.Default.UpgradedToVersion == 2)
            {
                try { UpgradeToVersion2(); } catch { }
            }

            // A value left at 0 falls outside 1 to 4 and becomes 1.0; 2.5 is kept.
            if(FontScalingFactor < 1 || FontScalingFactor > 4)
            {
                FontScalingFactor = 1.0;
            }
        }

        private void UpgradeToVersion2()
        {
            foreach(var profile in _layoutProfiles)
            {
                // Only the first model of a top-level split is touched, and only when it is a
                // pane. For example, "Traffic,Stats" becomes "Traffic,Stats,Quotas". An empty
                // list, or one already containing the text Quotas, is left alone, so repeated runs
                // add nothing.
                if(profile.Layout?.ContentModel is Locktime.Wpf.Models.LayoutSplitModel splitModel)
                {
                    if(splitModel.FirstModel is Locktime.Wpf.Models.LayoutPaneModel paneModel)
                    {
                        if(!string.IsNullOrWhiteSpace(paneModel.Modules) && !paneModel.Modules.Contains("Quotas"))
                        {
                            paneModel.Modules += ",Quotas";
                        }
                    }
                }
            }
        }

        private void InitLayoutProfiles()
        {
            if(_layoutProfiles == null)
            {
                _layoutProfiles = new List<LayoutProfile>();
            }
            // InitList receives the old single LayoutModel and the saved index, and its result
            // replaces the index.
            ActiveLayoutProfileIx = LayoutProfile.InitList(_layoutProfiles, LayoutModel, ActiveLayoutProfileIx);
        }
    }
}
