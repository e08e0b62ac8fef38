/*
 * Backs the version checker options page. The view model wraps seven
 * VersionCheckerSettings.Default values in OptionsValue objects whose callbacks write each one
 * back to the same setting. These are whether checking is on, what is checked, whether testing
 * versions count, and the three ignored version strings. The code-behind adds a button that
 * empties the three ignored-version edit boxes.
 */
using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core.VersionChecker;
using NLClientApp.Core.Options;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Interaction logic for OptionsClientVersionChecker.xaml
    /// </summary>
    public partial class OptionsClientVersionChecker : UserControl
    {
        public OptionsClientVersionChecker()
        {
            // Bindings in the XAML resolve against this view model as soon as InitializeComponent
            // creates them.
            DataContext = new OptionsClientVersionCheckerVM();
            InitializeComponent();
        }

        /// <summary>
        /// Clears only the text of the three edit boxes and makes no assignment to the view model.
        /// </summary>
        private void BtnIgnoreClean_Click(object sender, RoutedEventArgs e)
        {
            EditBoxIgnored.Text = "";
            EditBoxIgnoredTesting.Text = "";
            EditBoxIgnoredLocDb.Text = "";
        }
    }

    class OptionsClientVersionCheckerVM : OptionsPageVM
    {
        OptionsValue<bool> _isEnabled;
        OptionsValue<bool> _checkForProduct;
        OptionsValue<bool> _checkForLockDb;
        OptionsValue<bool> _includeTestingVersions;
        OptionsValue<string> _ignoredVersion;
        OptionsValue<string> _ignoredTestingVersion;
        OptionsValue<string> _ignoredLocDbVersion;

        public OptionsClientVersionCheckerVM()
        {
            // Each wrapper starts from the current setting, and its callback writes to the setting
            // it was read from.
            _isEnabled = RegisterValue(VersionCheckerSettings.Default.IsEnabled, (x) => VersionCheckerSettings.Default.IsEnabled = x);
            _checkForProduct = RegisterValue(VersionCheckerSettings.Default.CheckForProduct, (x) => VersionCheckerSettings.Default.CheckForProduct = x);
            _checkForLockDb = RegisterValue(VersionCheckerSettings.Default.CheckForLocDb, (x) => VersionCheckerSettings.Default.CheckForLocDb = x);
            _includeTestingVersions = RegisterValue(VersionCheckerSettings.Default.IncludeTestingVersions, (x) => VersionCheckerSettings.Default.IncludeTestingVersions = x);
            _ignoredVersion = RegisterValue(VersionCheckerSettings.Default.IgnoredVersion, (x) => VersionCheckerSettings.Default.IgnoredVersion = x);
            _ignoredTestingVersion = RegisterValue(VersionCheckerSettings.Default.IgnoredTestingVersion, (x) => VersionCheckerSettings.Default.IgnoredTestingVersion = x);
            _ignoredLocDbVersion = RegisterValue(VersionCheckerSettings.Default.IgnoredLocDbVersion, (x) => VersionCheckerSettings.Default.IgnoredLocDbVersion = x);
        }

        public bool IsEnabled
        {
            get { return _isEnabled.Value; }
            set { _isEnabled.Value = value; }
        }

        public bool CheckForProduct
        {
            get { return _checkForProduct.Value; }
            set { _checkForProduct.Value = value; }
        }

        public bool CheckForLocDb
        {
            // The field _checkForLockDb stands behind the CheckForLocDb property and setting.
            get { return _checkForLockDb.Value; }
            set { _checkForLockDb.Value = value; }
        }

        public bool IncludeTestingVersions
        {
            get { return _includeTestingVersions.Value; }
            set { _includeTestingVersions.Value = value; }
        }

        /// <summary>
        /// The ignored version strings are kept as plain text; nothing here parses or checks them.
        /// </summary>
        public string IgnoredVersion
        {
            get { return _ignoredVersion.Value; }
            set { _ignoredVersion.Value = value; }
        }

        public string IgnoredTestingVersion
        {
            get { return _ignoredTestingVersion.Value; }
            set { _ignoredTestingVersion.Value = value; }
        }

        public string IgnoredLocDbVersion
        {
            get { return _ignoredLocDbVersion.Value; }
            set { _ignoredLocDbVersion.Value = value; }
        }
    }
}
