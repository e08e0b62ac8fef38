/*
 * Adds an application path value to the function being edited, either typed into the combo box or
 * picked from it, and removes the selected path from the list. The view model is taken from the
 * DataContext.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interaction logic for FilterValPathEd.xaml
    /// </summary>
    public partial class FilterValPathEd : UserControl
    {
        public FilterValPathEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;

            var path = CBPaths.SelectedItem as FilterValPathVM;
            // Non-blank typed text takes priority. Its text replaces the selected item, and a new
            // AppPathFilterValue is built from the raw string.
            if (!string.IsNullOrWhiteSpace(CBPaths.Text))
            {
                path = new FilterValPathVM(new AppPathFilterValue(CBPaths.Text));
            }

            // A null path here means nothing was selected and no text was typed, so nothing is
            // added.
            if(path != null)
            {
                vm.SelectedFn.Values.Add(path);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;

            var path = LBPaths.SelectedItem as FilterValPathVM;
            if (path != null)
            {
                vm.SelectedFn.Values.Remove(path);
            }
        }
    }
}
