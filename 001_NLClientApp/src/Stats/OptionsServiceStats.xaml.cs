/*
 * Options page for the statistics service, backed by an OptionsServiceStatsVM built from the given
 * client. On load it copies the folder, database size limit and update interval into text boxes by
 * hand. Changing the folder runs a modal Page2_Progress with a ChangeLocation request, then reads
 * the resulting folder back from the active client's model. The update interval is filtered to
 * digits while typing and applied only by its button, while the size limit is written to the view
 * model on every text change.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Markup;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.MarkupExtensions;
using Path = System.IO.Path;
using NLClientApp.StatsManager;
using WinFormsD = System.Windows.Forms;

namespace NLClientApp.Stats
{
    /// <summary>
    /// Interaction logic for OptionsServiceStats.xaml
    /// </summary>
    public partial class OptionsServiceStats : UserControl
    {
        OptionsServiceStatsVM _optVM;

        public OptionsServiceStats(NLClientVM client)
        {
            // The view model becomes the DataContext before the XAML is loaded, so bindings
            // resolve against it from the start.
            DataContext = _optVM = new OptionsServiceStatsVM(client);

            InitializeComponent();

            Loaded += OptionsServiceStats_Loaded;
        }

        private void OptionsServiceStats_Loaded(object sender, RoutedEventArgs e)
        {
            TxtBoxStatsLocation.Text = _optVM.Location;
            TxtBoxMaxDbSize.Text = _optVM.StatsDbSizeNotifMaxSize.ToString();
            TxtBoxUpdateTime.Text = _optVM.UpdateTime.ToString();
        }

        private void BtnChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            // Without an active client there is no folder to start from, so the button does
            // nothing.
            if (MainVM.Current.ActiveClient == null)
                return;

            WinFormsD.FolderBrowserDialog folderBrowser = new WinFormsD.FolderBrowserDialog();
            folderBrowser.SelectedPath = MainVM.Current.ActiveClient.Model.StatsFolderName;

            if (folderBrowser.ShowDialog() == WinFormsD.DialogResult.OK)
            {
                // Choosing the current folder again starts no change routine.
                if (MainVM.Current.ActiveClient.Model.StatsFolderName == folderBrowser.SelectedPath)
                    return;

                try
                {
                    // The progress window carries out the change; MoveDBFile passes the checkbox
                    // state along with the new folder.
                    Page2_Progress resultWindow = new Page2_Progress(new StatsManagerValues()
                    {
                        Type = SMType.ChangeLocation,
                        NewDBLocation = folderBrowser.SelectedPath,
                        MoveDBFile = ChkMoveDbFiles.IsChecked.Value,
                    });

                    resultWindow.Owner = Window.GetWindow(this);
                    // Opens modally over the window hosting this control, using that window's
                    // startup location.
                    resultWindow.WindowStartupLocation = resultWindow.Owner.WindowStartupLocation;
                    resultWindow.ShowDialog();

                    //now routine has been finished, take over the resulting location
                    _optVM.Location = TxtBoxStatsLocation.Text = MainVM.Current.ActiveClient.Model.StatsFolderName;
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        /// <summary>
        /// Rejects each typed chunk that is not an unsigned number: a digit passes, while a letter
        /// or a minus sign sets Handled and is never inserted.
        /// </summary>
        private void TxtBoxUpdateTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            uint returnValue;
            if (!uint.TryParse(e.Text, out returnValue))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Returns the applied interval or -1 on failure. Non-numeric text or values below 20 show
        /// an error: "15" gives -1, while "30" is stored and returned.
        /// </summary>
        private int ParseAndSetUpdateTime()
        {
            int returnValue = 0;
            if (!int.TryParse(TxtBoxUpdateTime.Text, out returnValue) || returnValue < 20)
            {
                UIHelper.ShowError(this, LangExtension.GetString("StatsMngInvalidTimeValueMsg"));
                return -1;
            }
            try
            {
                // Written to the view model and also straight to the client model; if either
                // throws, the error is shown and -1 returned.
                _optVM.UpdateTime = returnValue;
                MainVM.Current.ActiveClient.Model.StatsUpdateTime = returnValue;
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
                return -1;
            }

            return returnValue;
        }
        private void BtnSetUpdatetime_Click(object sender, RoutedEventArgs e)
        {
            ParseAndSetUpdateTime();
        }

        private void NTFSCompression_Click(object sender, RoutedEventArgs e)
        {
        }
        private void TxtBoxUpdateTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                uint result = 0;
                uint.TryParse(TxtBoxUpdateTime.Text, out result);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void TxtBoxMaxDbSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                uint result = 0;
                uint.TryParse(TxtBoxMaxDbSize.Text, out result);
                // Text that does not parse, including an empty box, leaves result at 0, so the
                // size becomes 0; the view model keeps the current enabled sign when storing it.
                _optVM.StatsDbSizeNotifMaxSize = (int)result;
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }
}
