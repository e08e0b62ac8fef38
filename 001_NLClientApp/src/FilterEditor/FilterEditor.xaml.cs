/*
 * Hosts the window for editing one filter, with a FilterEditorVM as its DataContext. All three
 * constructors end in InitInternal, which assigns the view model before the XAML is loaded. The
 * button handlers change the view model's Filter in place. Functions are added or replaced through
 * a modal FilterFunctionEditor, and base filters move between the view model's BaseFilters list
 * and the filter's own BaseFilters. Saving is handed to the view model, and the window closes only
 * if Save does not throw.
 */
using NLog;
using NLog.Fluent;
using NLog.Targets;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using NLClientApp.FilterEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interakční logika pro FilterEditor.xaml
    /// </summary>
    public partial class FilterEditor : Window, INotifyPropertyChanged
    {
        FilterEditorVM _vm;

        void OnPropertyChanged(string propertyName)
        {           
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
     

        /// <summary>
        /// Unlike the two-argument overload, this one passes a null filter on to FilterEditorVM
        /// instead of rejecting it.
        /// </summary>
        public FilterEditor(NLClientVM client)
        {
            InitInternal(client, null);
        }

        public FilterEditor(NLClientVM client, FilterVM flt)
        {
            if (flt == null)
                throw new ArgumentException("Filter can't be null");

            InitInternal(client, flt);
        }

        public FilterEditor(FilterEditorVM viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            InitInternal(viewModel);
        }
        /// <summary>
        /// Wraps the client and filter in a new FilterEditorVM, passing null as its third
        /// constructor argument.
        /// </summary>
        private void InitInternal(NLClientVM client, FilterVM flt)
        {
            InitInternal(new FilterEditorVM(client, flt, null));
        }

        private void InitInternal(FilterEditorVM viewModel)                    

        {
            _vm = viewModel;
            // DataContext is set before InitializeComponent so that bindings created while the
            // XAML loads resolve against the view model.
            DataContext = _vm;            
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
               
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Close runs only after Save returns; if Save throws, the error is shown and the
            // window stays open.
            try
            {
                _vm.Save();
                this.Close();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {        
            _vm.Reset();
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private void BtnFnAdd_Click(object sender, RoutedEventArgs e)
        {                       
            var dlg = new FilterFunctionEditor(_vm.Filter, null);
            dlg.Owner = this;
            var result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true together with a chosen
            // function adds anything, so cancelling or closing the dialog leaves Functions
            // unchanged.
            if (result.HasValue && result.Value && dlg.ViewModel.SelectedFn != null)
            {
                _vm.Filter.Functions.Add(dlg.ViewModel.SelectedFn);
            }
        }

        private void BtnFnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Works on the item selected in the TVFuns tree; with nothing selected, or a selection
            // that is not a FilterFunctionVM, the button does nothing.
            var selectedFn = TVFuns.SelectedItem as FilterFunctionVM;

            if (selectedFn != null)
            {
                var dlg = new FilterFunctionEditor(_vm.Filter, selectedFn);
                dlg.Owner = this;
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value && dlg.ViewModel.SelectedFn != null)
                {
                    // The result replaces the original function at its current index instead of
                    // being appended, so the order of the functions is kept.
                    _vm.Filter.Functions[_vm.Filter.Functions.IndexOf(selectedFn)] = dlg.ViewModel.SelectedFn;
                }
            }
        }

        private void BtnFnDel_Click(object sender, RoutedEventArgs e)
        {
            if (TVFuns.SelectedItem != null)
            {               
                _vm.Filter.Functions.Remove(TVFuns.SelectedItem as FilterFunctionVM);
            }
        }

        private void BtnBaseFltAdd_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected filter out of the view model's list of available base filters and
            // into the edited filter's BaseFilters, so it can't be picked twice from the source
            // list.
            if (LBBaseFltsSrc.SelectedItem != null)
            {
                var flt = (FilterVM)LBBaseFltsSrc.SelectedItem;
                _vm.BaseFilters.Remove(flt);
                _vm.Filter.BaseFilters.Add(flt);
            }            
        }

        private void BtnBaseFltDel_Click(object sender, RoutedEventArgs e)
        {
            if (LBBaseFltsDst.SelectedItem != null)
            {
                // Reverse of the add handler: the filter returns to the available list and leaves
                // the edited filter's base filters.
                var flt = (FilterVM)LBBaseFltsDst.SelectedItem;
                _vm.BaseFilters.Add(flt);
                _vm.Filter.BaseFilters.Remove(flt);
            }
        }     
    }
}
