/*
 * Hosts the connection-info view as a module with its own CnnInfoVM. When the module starts, focus
 * goes to the search box. When it stops, the view model is detached and disposed.
 */
using System.Windows;
using Locktime.Wpf.Controls;

namespace NLClientApp.Modules.CnnInfo
{
    public partial class CnnInfoControl : IModule
    {
        public CnnInfoVM ViewModel => DataContext as CnnInfoVM;

        public CnnInfoControl()
        {
            InitializeComponent();
            DataContext = new CnnInfoVM();
        }

        public void OnIsShownChanged(bool isShown)
        {
        }

        public void OnStarted()
        {
            SearchBox.Focus();
        }

        public void OnStopped()
        {
            // DataContext is cleared before Dispose, so bindings no longer point at the view model
            // while it is torn down.
            var ctx = ViewModel;
            DataContext = null;
            ctx.Dispose();
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the text box directly, then runs the view model's clear command if one
            // exists.
            SearchBox.Text = "";
            ViewModel.ClearCommand?.Execute(null);
            SearchBox.Focus();
        }
    }
}
