/*
 * A window that lists notifications from the main view model and handles their buttons. A row's
 * help button opens the link stored in its Tag, its action button runs the notification's action,
 * and its dismiss button asks for confirmation before dismissing that one notification on its own
 * client. The about button opens the about box once this window has closed. Whenever the window
 * closes, every client that has at least one notification listed is told to clear its
 * notifications.
 */
using Locktime.Wpf.MarkupExtensions;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using CoreLib.Process;

namespace NLClientApp.Notifications
{
    public partial class NotificationsView : Window
    {
        public NotificationsView()
        {
            InitializeComponent();
            // Clearing is hooked to Closed rather than to the close button, so it also runs when
            // the window is closed some other way.
            Closed += OnClosed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Distinct sends one clear call to each client, however many of its notifications are
            // listed. The empty catch means a failure on one client does not stop the others from
            // being cleared.
            foreach (var client in Core.ViewModels.MainVM.Current.Notifications.Select(x => x.Client).Distinct())
            {
                try
                {
                    client.Model.ClearNotifications();
                }
                catch
                {
                }
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The link is read from the clicked button's Tag. If the sender is not a Button or the
            // Tag is not a string, nothing happens.
            var link = (sender as Button)?.Tag as string;
            if (link != null)
            {
                try
                {
                    ProcessHelper.TryRunLink(link);
                }
                catch (Exception ex)
                {
                    Core.UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnOpenAbout_Click(object sender, RoutedEventArgs e)
        {
            // Post queues the about box, so Close below runs first and the dialog opens only
            // afterwards, modal and owned by this window's owner.
            System.Threading.SynchronizationContext.Current.Post(state =>
            {
                new MainWindow.AboutBox { Owner = Owner }.ShowDialog();
            }, null);
            Close();
        }        

        private void BtnDismiss_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                // The notification comes from the DataContext of the clicked row, so each button
                // acts on its own item.
                var notification = button.DataContext as Core.ViewModels.NotificationVM;
                if (notification != null)
                {
                    try
                    {
                        // The localized confirmation text has "<br/>" turned into newlines. Only a
                        // confirmed answer dismisses the notification, and only this one id, sent
                        // to its own client.
                        if (Core.UIHelper.ShowConfirmation(this, LangExtension.GetString("NotifDismissConfirmation").Replace("<br/>", "\n")))
                        {
                            notification.Client.Model.DismissNotifications(new[] { notification.Id });
                        }
                    }
                    catch (Exception ex)
                    {
                        Core.UIHelper.ShowError(this, ex);
                    }
                }
            }
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                var notification = button.DataContext as Core.ViewModels.NotificationVM;
                if (notification != null)
                {
                    try
                    {
                        Modules.DefaultCommands.RunAction(notification.Action);
                    }
                    catch (Exception ex)
                    {
                        Core.UIHelper.ShowError(this, ex);
                    }
                }
            }
        }
    }
}
