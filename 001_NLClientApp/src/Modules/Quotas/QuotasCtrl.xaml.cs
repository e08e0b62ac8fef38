using System.Linq;
using System.Windows.Controls;

using Locktime.Wpf.Controls;

using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.Quotas
{
    /// <summary>
    /// The quota panel: the quota rules of the active client with their live state.
    /// </summary>
    public partial class QuotasCtrl : UserControl, IModule
    {
        readonly QuotasVM _vm = new QuotasVM();

        public QuotasCtrl()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        public void OnStarted()
        {
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            _vm.Client = MainVM.Current.ActiveClient;
            _vm.Start();
        }

        public void OnIsShownChanged(bool isShown)
        {
            // No refresh while the panel is hidden.
            if (isShown)
                _vm.Resume();
            else
                _vm.Pause();
        }

        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= OnActiveClientChanged;
            _vm.Stop();
            _vm.Client = null;
        }

        /// <summary>
        /// The list is built again for the new client.
        /// </summary>
        private void OnActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Stop();
            _vm.Client = MainVM.Current.ActiveClient;
            _vm.Start();
        }

        private void LVQuotas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LVQuotas.ContextMenu.Items.Clear();
            var rules = LVQuotas.SelectedItems.OfType<QuotasItemVM>().Select(x => x.Rule).ToList();
            MainVM.Current.AddContextMenuItems(this, LVQuotas.ContextMenu, rules);
            if (LVQuotas.ContextMenu.Items.Count == 0)
                e.Handled = true;
        }
    }
}
