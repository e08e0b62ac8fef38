/*
 * Adds the network picked in the combo box to the edited function's values, or removes the
 * selected one from the list. Each value is built from the network's index and its owning
 * function.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interaction logic for FilterValNetworkEd.xaml
    /// </summary>
    public partial class FilterValNetworkEd : UserControl
    {
        public FilterValNetworkEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;
            var net = CBValue.SelectedItem as NetworkVM;

            if (net != null)
            {
                // Stores only net.Model.Index together with SelectedFn, not the NetworkVM itself.
                vm.SelectedFn.Values.Add(new NLClientApp.Core.ViewModels.FilterValNetworkVM(vm.SelectedFn, net.Model.Index));
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;
            // Deleting does nothing unless the list has a network value selected.
            var net = LBValues.SelectedItem as FilterValNetworkVM;

            if (net != null)
            {
                vm.SelectedFn.Values.Remove(net);
            }
        }
    }
}
