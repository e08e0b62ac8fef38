/*
 * Code-behind for an export dialog where the user picks a target folder and requests an export.
 * The outcome stays in two public fields, which can be read after the window closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Shapes;

namespace NLClientApp.Stats
{
    /// <summary>
    /// Interaction logic for StatsExportWindow.xaml
    /// </summary>
    public partial class StatsExportWindow : Window
    {
        public bool _saveToCVS = false;
        /// <summary>
        /// Defaults to the folder of the entry assembly, which the constructor also shows in the
        /// text box.
        /// </summary>
        public String _saveDir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public StatsExportWindow()
        {
            InitializeComponent();
            TxtBoxSaveLocation.Text = _saveDir;
        }

        private void BtnChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog BrowseForSaveDir = new FolderBrowserDialog();
            BrowseForSaveDir.SelectedPath = _saveDir;
            if (BrowseForSaveDir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only an OK result with a different folder updates the field and the text box,
                // and it updates both together.
                if (_saveDir != BrowseForSaveDir.SelectedPath)
                {
                    TxtBoxSaveLocation.Text = _saveDir = BrowseForSaveDir.SelectedPath;
                }
            }
        }
        private void BtnExportStats_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window any other way leaves this false.
            _saveToCVS = true;
            this.Close();
        }
    }
}
