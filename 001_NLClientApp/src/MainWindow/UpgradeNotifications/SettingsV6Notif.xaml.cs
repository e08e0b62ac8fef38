/*
 * Notification window that, when OK is clicked, records confirmation of the settings version
 * through the service model, then closes; a second button opens a help page in the browser.
 */
namespace NLClientApp.MainWindow.UpgradeNotifications
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using NLClientApp.Core;
    using NLClientApp.Core.ViewModels;
    using NLServiceVM = NLClientApp.Core.ViewModels.NLClientVM;
    using CoreLib.Process;
    using Locktime.Wpf.Controls;

    public partial class SettingsV6Notif : NotifWindow
    {
        public NLServiceVM Svc { get; protected set; }

        public bool Confirmed { get; protected set; }
 
        public SettingsV6Notif(NLServiceVM svc)
        {
            // A null service is rejected before the controls load, so the click handlers can rely
            // on Svc being set.
            Svc = svc ?? throw new ArgumentNullException();

            this.InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Svc.Model.ConfirmSettingsVersion();
            }
            catch (Exception ex)
            {
                // A failed confirmation is shown as an error rather than thrown, and the window
                // still closes below.
                UIHelper.ShowError(null, ex);
            }

            this.Close();
        }

        private void BtnLearnMore_Click(object sender, RoutedEventArgs e)
        {
            // Opens the blocker help page.
            ProcessHelper.TryRunLink("https://product.example/docs/user-gui-client/child-windows/blocker");
        }
    }
}
