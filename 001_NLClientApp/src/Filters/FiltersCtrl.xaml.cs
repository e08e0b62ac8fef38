/*
 * Shows the active client's filters as a module. OnStarted subscribes to MainVM's client,
 * selection and search events and passes the search parser and the client to FiltersVM; OnStopped
 * removes those handlers. The list is shown through the FiltersCvs CollectionViewSource. Its
 * Filter handler asks DataFilter.IsMatch for each item, and the view is refreshed whenever
 * DataFilter raises Changed. Edit and delete go through DefaultCommands, and add opens
 * FilterEditor as a dialog owned by this control's window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Locktime.Wpf;
using Locktime.Wpf.Controls;

using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules;

namespace NLClientApp.Filters
{
    /// <summary>
    /// The filter panel: the filters of the active client, searched by the main search text, with
    /// add, edit and delete. The selection follows MainVM.SelectedNode both ways.
    /// </summary>
    public partial class FiltersCtrl : UserControl, IModule
    {
        readonly FiltersVM _vm = new FiltersVM();

        public FiltersCtrl()
        {
            InitializeComponent();
            DataContext = _vm;

            // This handler is attached once for the control's whole life, unlike the MainVM
            // handlers, which last only from OnStarted to OnStopped.
            _vm.DataFilter.Changed += DataFilter_Changed;
        }

        public void OnStarted()
        {
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
            MainVM.Current.SearchStringChanged += OnSearchStringChanged;

            _vm.DataFilter.SearchString = MainVM.Current.SearchStringParser;
            _vm.Client = MainVM.Current.ActiveClient;
        }

        public void OnIsShownChanged(bool isShown)
        {
        }

        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= OnActiveClientChanged;
            MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
            MainVM.Current.SearchStringChanged -= OnSearchStringChanged;
        }

        private void OnActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Client = MainVM.Current.ActiveClient;
        }

        private void OnSearchStringChanged(object sender, EventArgs e)
        {
            _vm.DataFilter.OnSearchStringChanged();
        }

        private void DataFilter_Changed(object sender, EventArgs e)
        {
            // FindResource throws when no resource has this key. The as cast and ?. cover a
            // resource of another type, or a source that has no view yet.
            var cvs = FindResource("FiltersCvs") as CollectionViewSource;
            cvs?.View?.Refresh();
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = _vm.DataFilter.IsMatch(e.Item as FilterVM);
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            // Only a filter is selected here; the list keeps its selection for any other node.
            if (MainVM.Current.SelectedNode is FilterVM flt && LVFilters.SelectedItem != flt)
            {
                // Setting SelectedItem raises LVFilters_SelectionChanged, which writes flt back to
                // SelectedNode. The inequality check above skips the set when the list already
                // shows this filter.
                LVFilters.SelectedItem = flt;
                // Scrolls only when the list accepted the filter as its selection.
                if (LVFilters.SelectedItem != null)
                    LVFilters.ScrollIntoView(flt);
            }
        }

        private void LVFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LVFilters.SelectedItem is FilterVM flt)
                MainVM.Current.SelectedNode = flt;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // With no active client there is nothing to build FilterEditor for.
            if (_vm.Client == null)
                return;

            try
            {
                new NLClientApp.FilterEditor.FilterEditor(_vm.Client) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            OnUserEdit();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // ToList makes a new list, so the items handed over don't change while the delete
            // runs.
            DefaultCommands.Delete(this, LVFilters.SelectedItems.OfType<FilterVM>().ToList());
        }

        private void OnUserEdit()
        {
            // Predefined filters can't be edited.
            if (LVFilters.SelectedItem is FilterVM flt && !flt.IsPredefined)
                DefaultCommands.Edit(this, flt);
        }

        private void LVFilters_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                OnUserEdit();
            else if (e.Key == Key.Delete)
                DefaultCommands.Delete(this, LVFilters.SelectedItems.OfType<FilterVM>().ToList());
        }

        private void LVFilters_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click on the header or on empty space has no ListViewItem above its source,
            // so it does nothing.
            if (TreeHelper.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject) != null)
                OnUserEdit();
        }

        private void LVFilters_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LVFilters.ContextMenu.Items.Clear();
            MainVM.Current.AddContextMenuItems(this, LVFilters.ContextMenu, LVFilters.SelectedItems.OfType<FilterVM>().ToList());
            // Marking the event handled stops WPF from opening an empty menu when MainVM added no
            // items.
            if (LVFilters.ContextMenu.Items.Count == 0)
                e.Handled = true;
        }
    }
}
