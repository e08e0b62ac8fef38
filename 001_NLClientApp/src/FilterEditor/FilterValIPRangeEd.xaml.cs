/*
 * Lets the user type an IP range into a text box and add it to the values of the function being
 * edited, or remove the selected range from the list. It relies on its DataContext being the
 * editor's FilterFunctionEditorVM.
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
    /// Interaction logic for FilterValIPRangeEd.xaml
    /// </summary>
    public partial class FilterValIPRangeEd : UserControl
    {
        public FilterValIPRangeEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = (FilterFunctionEditorVM)this.DataContext;
                // Parsing is inside the try block, so text that does not parse shows an error
                // dialog and adds nothing.
                var value = NLClientApp.Core.ViewModels.FilterValIPRangeVM.Parse(TBValue.Text);
                vm.SelectedFn.Values.Add(value);
            }
            catch(Exception ex)
            {
                UIHelper.ShowError(this, LangExtension.GetString("FltValPortRngEdInvalidPortRangeMsg"), ex);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var vm = (FilterFunctionEditorVM)this.DataContext;
            // Nothing happens when no item is selected or the selection is not an IP range value.
            var value = LBValues.SelectedItem as FilterValIPRangeVM;
            if (value != null) vm.SelectedFn.Values.Remove(value);
        }
    }
}
