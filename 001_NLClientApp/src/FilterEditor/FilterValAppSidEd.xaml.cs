/*
 * Provides the value editors shown inside the filter function editor, one UserControl for each
 * value type: application IDs, domain names, paths, tags, user SIDs and protocols. Each control
 * expects its DataContext to be a FilterFunctionEditorVM and edits the Values collection of that
 * view model's SelectedFn directly. The domain-name and path editors share an edit cycle. Edit
 * copies the selected value's Name into TBValue and sets IsValueEditMode. Add replaces the
 * remembered value with a new one built from the text, and CancelValueEdit clears the text, the
 * remembered value and the mode. Applications are picked in a modal AppSelector owned by the
 * window that contains the control.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.FilterEditor
{
    /// <summary>
    /// Interakční logika pro FilterValAppSidEd.xaml
    /// </summary>
    public partial class FilterValAppSidEd : UserControl
    {
        public FilterValAppSidEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The selector is opened without its filters tab. Its Owner is the nearest Window
            // found up the visual tree, because this control is not a window itself.
            var appSelector = new Modules.AppSelector.AppSelector(null);
            appSelector.RemoveFiltertsTab();
            appSelector.Owner = Locktime.Wpf.TreeHelper.FindVisualParent<Window>(this);
            appSelector.ShowDialog();

            // Requires a FilterFunctionEditorVM as DataContext; the unchecked cast throws for any
            // other type.
            var fltFnVM = (FilterFunctionEditorVM)DataContext;

            // A null Result adds nothing; otherwise only its AppId is stored, wrapped in a new
            // FilterValAppIdVM.
            if (appSelector.Result != null)
            {
                fltFnVM.SelectedFn.Values.Add(new FilterValAppIdVM(appSelector.Result.AppId));
            }        
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            // Removes only the single selected item; a selection that is not a FilterValAppIdVM is
            // ignored.
            var fltEditable = LBValues.SelectedItem as FilterValAppIdVM;

            if (fltEditable != null)
            {               
                fltFnVM.SelectedFn.Values.Remove(fltEditable);
            }
        }
    }

    public partial class FilterValDomainNameEd : UserControl
    {
        /// <summary>
        /// Value chosen with Edit, kept so that the next Add replaces it; null while a new value is
        /// being entered.
        /// </summary>
        FilterValDomainNameVM _editedValue;

        public FilterValDomainNameEd()
        {
            InitializeComponent();
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a list first, because removing items from Values can
            // change SelectedItems while it is being enumerated.
            var valueList = LBValues.SelectedItems.OfType<FilterValDomainNameVM>().ToList();

            foreach (var item in valueList)
            {
                ViewModel.SelectedFn.Values.Remove(item);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Empty text does nothing and keeps any edit in progress. Example: after Edit on an
            // item named a.com with the text changed to b.com, Add removes the a.com item and
            // appends a new b.com value, so the edited entry moves to the end of the list.
            if (!string.IsNullOrEmpty(TBValue.Text))
            {
                if (_editedValue != null)
                    ViewModel.SelectedFn.Values.Remove(_editedValue);

                ViewModel.SelectedFn.Values.Add(new FilterValDomainNameVM(new DomainNameFilterValue(TBValue.Text)));
                // Clears _editedValue so that the next Add creates a new value instead of
                // replacing one.
                CancelValueEdit();
            }
        }
      
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            var valueVM = LBValues.SelectedItem as FilterValDomainNameVM;

            if (valueVM != null)
            {
                ViewModel.IsValueEditMode = true;
                TBValue.Text = valueVM.Name;
                _editedValue = valueVM;
            }
        }

        /// <summary>
        /// Reads DataContext on every access, so it always reflects the current DataContext; it
        /// must be a FilterFunctionEditorVM.
        /// </summary>
        public FilterFunctionEditorVM ViewModel
        {
            get { return (FilterFunctionEditorVM)DataContext; }
        }

      
        private void BtnCancelValEdit_Click(object sender, RoutedEventArgs e)
        {
            CancelValueEdit();
        }

        private void CancelValueEdit()
        {
            _editedValue = null;
            TBValue.Text = "";
            ViewModel.IsValueEditMode = false;
        }

        /// <summary>
        /// Any exception from opening the help link is shown as an error instead of propagating out
        /// of the click handler.
        /// </summary>
        private void BtnDnsNameHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CoreLib.Process.ProcessHelper.RunLink(NetLimiter.Common.FltEdDnsNameHelpLink);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }

    public partial class FilterValPathEqEd : UserControl
    {
        /// <summary>
        /// Path chosen with Edit, kept so that the next Add replaces it; null while a new path is
        /// being entered.
        /// </summary>
        FilterValPathVM _editedPath;

        public FilterValPathEqEd()
        {
            InitializeComponent();
        }      

        private void BtnSelectApp_Click(object sender, RoutedEventArgs e)
        {
            // The selector is opened without its services and store apps tabs, owned by the
            // containing window.
            var appSelector = new Modules.AppSelector.AppSelector(null);
            appSelector.RemoveServicesTab();
            appSelector.RemoveStoreAppsTab();
            appSelector.Owner = Locktime.Wpf.TreeHelper.FindVisualParent<Window>(this);
            appSelector.ShowDialog();
            var fltFnVM = (FilterFunctionEditorVM)DataContext;

            // A chosen AppItemVM only fills TBValue with its file path; nothing is added until Add
            // is pressed, so the path can still be changed first.
            var appItem = appSelector.Result as Modules.AppSelector.AppItemVM;

            if (appItem != null)
            {
                TBValue.Text = appItem.App.FilePath;
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            // Selected paths are copied before removal so SelectedItems is not enumerated while
            // Values changes.
            var pathList = LBValues.SelectedItems.OfType<FilterValPathVM>().ToList();

            foreach (var path in pathList)
            {
                ViewModel.SelectedFn.Values.Remove(path);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Same replace-then-append rule as the domain-name editor: a path under edit is
            // removed and a new AppPathFilterValue is built from the text.
            if (!string.IsNullOrEmpty(TBValue.Text))
            {
                if (_editedPath != null)
                    ViewModel.SelectedFn.Values.Remove(_editedPath);

                ViewModel.SelectedFn.Values.Add(new FilterValPathVM(new AppPathFilterValue(TBValue.Text)));
                CancelValueEdit();
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            var path = LBValues.SelectedItem as FilterValPathVM;

            if (path != null)
            {
                ViewModel.IsValueEditMode = true;
                TBValue.Text = path.Name;
                _editedPath = path;
            }
        }

        public FilterFunctionEditorVM ViewModel
        {
            get { return (FilterFunctionEditorVM)DataContext; }
        }

        private void BtnCancelValEdit_Click(object sender, RoutedEventArgs e)
        {
            CancelValueEdit();
        }

        private void CancelValueEdit()
        {
            _editedPath = null;
            TBValue.Text = "";
            ViewModel.IsValueEditMode = false;
        }

        private void BtnPathHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CoreLib.Process.ProcessHelper.RunLink(NetLimiter.Common.FltEdPathHelpLink);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }

    public partial class FilterValTagsEd : UserControl
    {
        public FilterValTagsEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Any non-blank text in CBTags wins over the selected item and becomes a new
            // FilterValTagVM. If the text is blank or whitespace, the selected item is used, and
            // with neither nothing is added.
            var fltFnVM = (FilterFunctionEditorVM)DataContext;

            var selectedTag = CBTags.SelectedItem as FilterValTagVM;

            if (!string.IsNullOrWhiteSpace(CBTags.Text))
            {
                selectedTag = new FilterValTagVM(new AppTagFilterValue(CBTags.Text));
            }

            if (selectedTag != null)
            {
                fltFnVM.SelectedFn.Values.Add(selectedTag);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            var fltEditable = LBTags.SelectedItem as FilterValTagVM;
            if (fltEditable != null)
            {               
                fltFnVM.SelectedFn.Values.Remove(fltEditable);
            }
        }
    }

    public partial class FilterValUserEd : UserControl
    {
        public FilterValUserEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            // Only an item chosen in CBValue can be added; no free text is accepted, and a value
            // already in the list is not checked for here.
            var selectedValue = CBValue.SelectedItem as FilterValUserSidVM;

            if (selectedValue != null)
            {
                fltFnVM.SelectedFn.Values.Add(selectedValue);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            var fltEditable = LBValues.SelectedItem as FilterValUserSidVM;

            if (fltEditable != null)
            {               
                fltFnVM.SelectedFn.Values.Remove(fltEditable);
            }
        }
    }

    public partial class FilterValProtoEd : UserControl
    {
        public FilterValProtoEd()
        {
            InitializeComponent();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            // Adds the chosen protocol item itself to Values; with no selection, or one of another
            // type, nothing happens.
            var selectedValue = CBValue.SelectedItem as FilterValProtoVM;

            if (selectedValue != null)
            {
                fltFnVM.SelectedFn.Values.Add(selectedValue);
            }
        }

        private void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var fltFnVM = (FilterFunctionEditorVM)DataContext;
            // Only the single selected FilterValProtoVM is removed; other selections are ignored.
            var fltEditable = LBValues.SelectedItem as FilterValProtoVM;
          
            if (fltEditable != null)
            {
               
                fltFnVM.SelectedFn.Values.Remove(fltEditable);
            }
        }
    }
}
