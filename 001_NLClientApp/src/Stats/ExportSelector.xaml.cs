/*
 * Dialog that lets the user pick a target folder and confirm an export, editing the
 * ExportSelectorVM it is given. The constructor fills an empty SavePath with the desktop folder
 * and binds the window to that model, so the caller reads the chosen folder and flags from the
 * same object after the dialog closes. The browse button changes SavePath through a folder picker,
 * and the export button ends the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WinForms = System.Windows.Forms;
using NLClientApp.Core;

namespace NLClientApp.Stats
{
    /// <summary>
    /// Interaction logic for ExportSelector.xaml
    /// </summary>
    public partial class ExportSelector : Window
    {
        public ExportSelectorVM ExportSelectorData
        {
            get;
            set;
        }

        public ExportSelector(ExportSelectorVM expsel)
        {
            ExportSelectorData = expsel;

            if (string.IsNullOrEmpty(ExportSelectorData.SavePath))
                ExportSelectorData.SavePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            InitializeComponent();

            Loaded += OnLoaded;

            DataContext = ExportSelectorData;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        private void BtnSelectExportOutputLocation_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folderBrowser = new WinForms.FolderBrowserDialog();
            folderBrowser.SelectedPath = ExportSelectorData.SavePath;

            if (folderBrowser.ShowDialog() == WinForms.DialogResult.OK)
            {
                // Picking the folder already stored leaves the model untouched and raises no
                // notification.
                if (ExportSelectorData.SavePath == folderBrowser.SelectedPath)
                    return;

                try
                {
                    ExportSelectorData.SavePath = folderBrowser.SelectedPath;
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // A caller that opened the window with ShowDialog receives true here; closing the
            // window any other way yields false.
            DialogResult = true;
            Close();
        }
    }
}
