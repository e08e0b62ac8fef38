using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interaction logic for FilterFunctionEditor.xaml
    /// </summary>
    public partial class FilterFunctionEditor : Window
    {
        public FilterFunctionEditorVM ViewModel;

        private readonly NLClientApp.Core.ViewModels.FilterVM _flt;
        private readonly NLClientApp.Core.ViewModels.FilterFunctionVM _selectedFn;

        /// <summary>
        /// The view model is built and set as DataContext before InitializeComponent, so bindings
        /// in the XAML resolve against it from the first load.
        /// </summary>
        public FilterFunctionEditor(NLClientApp.Core.ViewModels.FilterVM flt, NLClientApp.Core.ViewModels.FilterFunctionVM selectedFn)
        {
            _flt = flt;
            _selectedFn = selectedFn;
            ViewModel = new FilterFunctionEditorVM(flt, selectedFn);
            this.DataContext = ViewModel;

            InitializeComponent();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true tells the ShowDialog caller to keep the edits; Cancel
            // closes with false.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// The view model copies the function it edits, so a new one made from the same arguments
        /// brings back the values the editor was opened with.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            ViewModel = new FilterFunctionEditorVM(_flt, _selectedFn);
            this.DataContext = ViewModel;
        }
    }
}
