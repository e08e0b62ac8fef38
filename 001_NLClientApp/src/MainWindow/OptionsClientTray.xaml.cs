/*
 * Backs the tray options page, editing ShowTrayIcon, MinimizeToTray and CloseToTray of
 * MainWindowSettings.Default through OptionsValue wrappers whose callbacks write each value back.
 * Save stores all three, then sets up the tray icon once more.
 */
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Options page of the tray icon and of minimizing and closing to the tray.
    /// </summary>
    public partial class OptionsClientTray : UserControl
    {
        public OptionsClientTray()
        {
            DataContext = new OptionsClientTrayVM();
            InitializeComponent();
        }
    }

    class OptionsClientTrayVM : OptionsPageVM
    {
        OptionsValue<bool> _showTrayIcon;
        OptionsValue<bool> _minimizeToTray;
        OptionsValue<bool> _closeToTray;

        public OptionsClientTrayVM()
        {
            _showTrayIcon = RegisterValue(MainWindowSettings.Default.ShowTrayIcon, (x) => MainWindowSettings.Default.ShowTrayIcon = x);
            _minimizeToTray = RegisterValue(MainWindowSettings.Default.MinimizeToTray, (x) => MainWindowSettings.Default.MinimizeToTray = x);
            _closeToTray = RegisterValue(MainWindowSettings.Default.CloseToTray, (x) => MainWindowSettings.Default.CloseToTray = x);
        }

        public override void Save()
        {
            _minimizeToTray.Save();
            _closeToTray.Save();
            _showTrayIcon.Save();
            // Writing ShowTrayIcon already calls InitTrayIcon when its value differs. This call
            // runs after all three values are stored, and also runs when ShowTrayIcon itself was
            // unchanged.
            MainWindow.Current.InitTrayIcon();
        }

        public bool ShowTrayIcon
        {
            get { return _showTrayIcon.Value; }
            set { _showTrayIcon.Value = value; }
        }

        public bool MinimizeToTray
        {
            get { return _minimizeToTray.Value; }
            set { _minimizeToTray.Value = value; }
        }

        public bool CloseToTray
        {
            get { return _closeToTray.Value; }
            set { _closeToTray.Value = value; }
        }

        /// <summary>
        /// Only these three values count as changes of the page.
        /// </summary>
        public override bool HasChange => _showTrayIcon.HasChange || _minimizeToTray.HasChange || _closeToTray.HasChange;
    }
}
