/*
 * Dialog that takes a registration code and submits it asynchronously through the client's model.
 * Success becomes true only after that call completes, so the caller can read it once the window
 * closes.
 */
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Windows;

namespace NLClientApp.MainWindow.RegData
{
    /// <summary>
    /// Interaction logic for RegDataWindow.xaml
    /// </summary>
    public partial class RegDataWindow : Window
    {
        public string RegCode { get; set; }
        public bool Success { get; protected set; }

        private NLClientVM _client;

        /// <summary>
        /// A null client is rejected at once, because the save handler depends on it.
        /// </summary>
        public RegDataWindow(NLClientVM client)
        {
            if (client == null)
                throw new ArgumentNullException();

            _client = client;

            // The window binds to itself, which is how the entered text reaches RegCode.
            this.DataContext = this;

            InitializeComponent();
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The buttons stay disabled while the request is pending, which blocks a second
                // submission.
                BtnBar.IsEnabled = false;
                Spinner.IsSpinning = true;

                // Input of only spaces trims to an empty string and is rejected below.
                RegCode = RegCode?.Trim();
                if (String.IsNullOrEmpty(RegCode))
                {
                    this.ShowWarning("Enter valid registration code");
                    return;
                }

                await _client.Model.SetRegistrationCodeAsync(RegCode);

                // Success is set before Close, so code reading it after the dialog returns sees
                // true.
                Success = true;
                this.Close();
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
            finally
            {
                // This runs on the early return for an empty code and after an error, restoring
                // the buttons either way.
                BtnBar.IsEnabled = true;
                Spinner.IsSpinning = false;
            }
        }
    }
}
