using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLClientApp.MainWindow.RegData;
using System.ComponentModel;
using System.Windows;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// The program's name and version, the connection, and the active client's licence, with a
    /// button to enter registration data.
    /// </summary>
    public partial class AboutBox : Window, INotifyPropertyChanged
    {
        public AboutBox()
        {
            DataContext = this;
            InitializeComponent();
            BtnRegister.IsEnabled = Client != null;
        }

        NLClientVM Client
        {
            get
            {
                var client = MainVM.Current.ActiveClient;
                return client != null && client.Model.State == NLServiceState.Opened ? client : null;
            }
        }

        public string AppVerName => MainVM.Current.NLAppVerName;

        public string StatusText => GetStatusText(Client);

        /// <summary>
        /// The status line for an opened client, or for none.
        /// </summary>
        internal static string GetStatusText(NLClientVM openedClient)
        {
            return openedClient != null
                ? LangExtension.GetString("AboutBoxStatus") + ": " + openedClient.HostName
                : LangExtension.GetString("AboutBoxFailedToConnectMessage");
        }

        /// <summary>
        /// A new view model on each read, so a registration shows at once.
        /// </summary>
        public NLLicenseVM License => Client != null ? new NLLicenseVM(Client.Model.License) : null;

        public Visibility LicenseVisibility => Client != null ? Visibility.Visible : Visibility.Collapsed;

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            var client = Client;
            if (client == null)
                return;

            var win = new RegDataWindow(client) { Owner = this };
            win.ShowDialog();
            if (win.Success)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(License)));
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
