using System;
using System.Windows;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.FwrManager
{
    /// <summary>
    /// Lists the pending firewall requests of a FwrManager.
    /// </summary>
    public partial class FwrWindow : Window
    {
        readonly FwrManager _manager;

        public FwrWindow(FwrManager manager)
        {
            InitializeComponent();
            _manager = manager;
            DataContext = manager;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnAllow_Click(object sender, RoutedEventArgs e)
        {
            Answer(sender, FwAction.Allow);
        }

        private void BtnDeny_Click(object sender, RoutedEventArgs e)
        {
            Answer(sender, FwAction.Deny);
        }

        /// <summary>
        /// Answers the request of the clicked item; the window closes when none is left.
        /// </summary>
        void Answer(object sender, FwAction action)
        {
            var fwr = (FwrVM)((FrameworkElement)sender).DataContext;
            try
            {
                _manager.Answer(fwr, action);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
                return;
            }
            _manager.UpdateFwrWindow(false);
        }
    }
}
