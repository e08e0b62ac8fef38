/*
 * Handles the buttons of the quota alert notification window, each of which reads the QuotaAlertVM
 * held in DataContext. Actions go through the rule's client model: answering, killing connections,
 * resetting or ignoring the quota, toggling the rule, or editing it. Kill, ignore, reset and
 * enable ask for confirmation first, and any exception from the service call is shown in an error
 * box instead of escaping the handler. Prev and Next move DetailsIx through the rule's overflows
 * and call Refresh after each step.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Locktime.Wpf.Controls;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service;

namespace NLClientApp.Modules.QuotaAlert
{
    /// <summary>
    /// Interaction logic for QuotaAlertWindow.xaml
    /// </summary>
    public partial class QuotaAlertWindow : NotifWindow
    {
        /// <summary>
        /// Null if DataContext holds anything but a QuotaAlertVM. The constructor sets it, and the
        /// handlers below use it without a null check.
        /// </summary>
        QuotaAlertVM ViewModel => DataContext as QuotaAlertVM;

        public QuotaAlertWindow(QuotaAlertVM vm)
        {
            if(vm == null)
            {
                throw new ArgumentNullException();
            }

            // DataContext is assigned before InitializeComponent, so the XAML bindings see the
            // view model as soon as they are built.
            DataContext = vm;

            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing counts as answering the alert. IsAnswered is sent to the service once, which
            // stops OnNewRule from reopening the window for this overflow (the service clears it
            // when the quota overflows again). If the update fails, the error is shown and the
            // window still closes.
            if (!ViewModel.QuotaRule.Model.IsAnswered)
            {
                ViewModel.QuotaRule.Model.IsAnswered = true;
                try
                {
                    ViewModel.QuotaRule.Filter.Client.Model.UpdateRule(ViewModel.QuotaRule.Model);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }

            Close();
        }

        private void BtnKill_Click(object sender, RoutedEventArgs e)
        {
            if (UIHelper.ShowConfirmation(this, LangExtension.GetString("QuotaWndKillCnnsMsg")))
            {
                try
                {
                    // With ApplyToAll set, 0 is sent in place of the shown entry's QuotaPtr. The
                    // ignore and reset handlers build their argument the same way.
                    var quotaPtr = ViewModel.ApplyToAll ? 0 : ViewModel.QuotaPtr;
                    ViewModel.QuotaRule.Filter.Client.Model.KillCnnsByQuota(ViewModel.QuotaRule.Model.Id, quotaPtr);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnIgnore_Click(object sender, RoutedEventArgs e)
        {
            if (UIHelper.ShowConfirmation(this, LangExtension.GetString("QuotaWndIgnoreQuotaMsg")))
            {
                try
                {
                    var quotaPtr = ViewModel.ApplyToAll ? 0 : ViewModel.QuotaPtr;
                    // This is the same ResetQuota call as BtnReset_Click. The two handlers differ
                    // only in the last argument, true here and false there.
                    ViewModel.QuotaRule.Filter.Client.Model.ResetQuota(ViewModel.QuotaRule.Model, quotaPtr, true);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (UIHelper.ShowConfirmation(this, LangExtension.GetString("QuotaWndResetQuotaMsg")))
            {
                try
                {
                    var quotaPtr = ViewModel.ApplyToAll ? 0 : ViewModel.QuotaPtr;
                    ViewModel.QuotaRule.Filter.Client.Model.ResetQuota(ViewModel.QuotaRule.Model, quotaPtr, false);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnEnable_Click(object sender, RoutedEventArgs e)
        {
            if (UIHelper.ShowConfirmation(this, LangExtension.GetString("QuotaWndDisableQuotaMsg")))
            {
                try
                {
                    // Flips the local IsEnabled flag first, then sends the whole rule model to the
                    // service.
                    ViewModel.QuotaRule.IsEnabled = !ViewModel.QuotaRule.IsEnabled;
                    ViewModel.QuotaRule.Filter.Client.Model.UpdateRule(ViewModel.QuotaRule.Model);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }


        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            DefaultCommands.Edit(this, ViewModel.QuotaRule);
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            // The index stops at 0. At index 0 Prev does nothing and Refresh is not called.
            if (ViewModel.DetailsIx > 0)
            {
                ViewModel.DetailsIx--;
                ViewModel.Refresh();
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // The upper bound is OverflowCount - 1. With 3 overflows the index runs 0 to 2, and
            // with 0 or 1 overflows Next never moves.
            if (ViewModel.DetailsIx < ViewModel.OverflowCount - 1)
            {
                ViewModel.DetailsIx++;
                ViewModel.Refresh();
            }
        }
    }
}
