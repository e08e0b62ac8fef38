/*
 * Parses the port range typed into a text box and adds it to the values of the function being
 * edited, and removes the selected range from the list. Bad input is reported in an error dialog
 * with a localized message. The view model comes from the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interaction logic for FilterValPortRangeEd.xaml
    /// </summary>
    public partial class FilterValPortRangeEd : UserControl
    {
        public FilterValPortRangeEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = (FilterFunctionEditorVM)this.DataContext;
                // If Parse throws, the catch shows the error, and the Values collection is left
                // unchanged because Add is never reached.
                var portRange = NLClientApp.Core.ViewModels.FilterValPortRangeVM.Parse(TBValue.Text);
                vm.SelectedFn.Values.Add(portRange);
            }
            catch(Exception ex)
            {
                UIHelper.ShowError(this,LangExtension.GetString("FltValPortRngErrorInvalid"), ex);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;

            // The "as" cast makes a missing or foreign selection a no-op instead of an exception.
            var portRange = LBValues.SelectedItem as FilterValPortRangeVM;
            if (portRange != null)
            {
                vm.SelectedFn.Values.Remove(portRange);
            }
        }
    }
}
