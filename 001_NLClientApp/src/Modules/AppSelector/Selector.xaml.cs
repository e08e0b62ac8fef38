/*
 * Code-behind for a modal window that lets the user pick one item from the apps, store apps,
 * services and filters tabs. The constructor builds an AppSelectorVM from the given client, or
 * from the active client when none is passed. Callers may remove tabs before showing the window.
 * Each Remove method also clears the matching Show flag, so LoadApps skips that list if it has not
 * run yet. Save, reached by the button or by a double click on an item, copies the view model's
 * selection into Result and closes. Closing any other way leaves Result null.
 */
using NetLimiter.Service;
using NetLimiter.Service.AppList;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace NLClientApp.Modules.AppSelector
{
    public partial class AppSelector : Window
    {
        public AppSelectorVM ViewModel => DataContext as AppSelectorVM;
        public AppSelectorItemVM Result { get; protected set; }

        public AppSelector(NLClientVM client = null)
        {
            InitializeComponent();
            DataContext = new AppSelectorVM(client);

            // Each list is sorted through its items view by the Name property of the item view
            // models, so all four tabs use the same ordering rule.
            LBApps.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            LBStoreApps.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            LBServices.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            LBFilters.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            // Store apps are only offered on Windows 10 or later. Removing the tab here also stops
            // that list from being loaded.
            if (!ViewModel.Client.IsWin10OrGreater)
            {
                RemoveStoreAppsTab();
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from the list boxes inside the
        /// tabs. The TabItem check reacts only to a real tab switch, so Result cannot come from a
        /// tab that is no longer visible.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is TabItem)
            {
                ViewModel.SelectedItem = null;
            }
        }

        public void RemoveAppsTab()
        {
            Tabs.Items.Remove(AppsTab);
            ViewModel.ShowApps = false;
        }

        public void RemoveServicesTab()
        {
            Tabs.Items.Remove(ServicesTab);
            ViewModel.ShowServices = false;
        }

        public void RemoveStoreAppsTab()
        {
            Tabs.Items.Remove(StoreAppsTab);
            ViewModel.ShowStoreApps = false;
        }

        public void RemoveFiltertsTab()
        {
            Tabs.Items.Remove(FiltersTab);
            ViewModel.ShowFilters = false;
        }

        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 is a double click, which confirms the item under the mouse the
            // same way the Save button does.
            if (e.ClickCount == 2)
            {
                Save();
            }
        }

        private void Save()
        {
            // Result may be null when nothing is selected, for example right after a tab switch
            // cleared the selection.
            Result = ViewModel.SelectedItem;
            Close();
        }
    }
}
