using System;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace NLClientApp.CnnLog
{
    /// <summary>
    /// Asks for the folder the connection log is saved to. _saveToFile is true only when the
    /// user chose Export; the folder is then in TxtBoxSaveLocation.
    /// </summary>
    public partial class CnnLogExportWindow : Window
    {
        public bool _saveToFile;

        public CnnLogExportWindow()
        {
            InitializeComponent();
            TxtBoxSaveLocation.Text = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }

        private void BtnChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folderBrowser = new WinForms.FolderBrowserDialog();
            folderBrowser.SelectedPath = TxtBoxSaveLocation.Text;

            if (folderBrowser.ShowDialog() == WinForms.DialogResult.OK)
                TxtBoxSaveLocation.Text = folderBrowser.SelectedPath;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            _saveToFile = true;
            Close();
        }
    }
}
