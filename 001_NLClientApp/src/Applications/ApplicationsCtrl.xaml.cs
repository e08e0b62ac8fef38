/*
 * The panel follows three events of the main window: the active client, the selected node and the
 * search text. OnStarted subscribes to them and OnStopped removes the same handlers, so the two
 * calls must stay paired. A change of the search filter raises Changed, which refreshes the
 * "AppsCvs" view, and that view's Filter handler then decides row by row. Selection flows both
 * ways between the list and MainVM.Current.SelectedNode. The buttons open the AppDb dialogs or
 * write the selected apps to the database, and any exception they throw is shown as an error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Locktime.Wpf.Controls;

using NLClientApp.AppDb;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.Applications;

namespace NLClientApp.Applications
{
    /// <summary>
    /// The application panel: the applications the active client knows, with their tags and
    /// signature, searched by the main search text. Selected applications can be stored in the
    /// application database (AppDb), whose tags can be viewed and brought onto the local apps.
    /// </summary>
    public partial class ApplicationsCtrl : UserControl, IModule
    {
        /// <summary>
        /// Set from the active client in OnStarted and on each client change; as a dependency
        /// property, bindings on it see the new client.
        /// </summary>
        public static readonly DependencyProperty ClientProperty =
            DependencyProperty.Register("Client", typeof(NLClientVM), typeof(ApplicationsCtrl), new PropertyMetadata());

        public NLClientVM Client
        {
            get { return (NLClientVM)GetValue(ClientProperty); }
            set { SetValue(ClientProperty, value); }
        }

        /// <summary>
        /// Created once with the control; OnStarted points its SearchString at the main window's
        /// parser.
        /// </summary>
        public AppDataFilter DataFilter { get; } = new AppDataFilter();

        public ApplicationsCtrl()
        {
            InitializeComponent();
            // The control is its own data context, so the XAML can bind to Client and DataFilter
            // directly.
            DataContext = this;

            // Subscribed in the constructor and not in OnStarted, so the refresh keeps working
            // across stop and start.
            DataFilter.Changed += DataFilter_Changed;
        }

        public void OnStarted()
        {
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
            MainVM.Current.SearchStringChanged += OnSearchStringChanged;

            DataFilter.SearchString = MainVM.Current.SearchStringParser;
            // Taken at start, because no ActiveClientChanged is raised for a client that is
            // already active.
            Client = MainVM.Current.ActiveClient;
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
            Client = MainVM.Current.ActiveClient;
        }

        private void OnSearchStringChanged(object sender, EventArgs e)
        {
            DataFilter.OnSearchStringChanged();
        }

        private void DataFilter_Changed(object sender, EventArgs e)
        {
            // View stays null until the source has built one, so the refresh is skipped then;
            // Refresh runs CollectionViewSource_Filter again on every item.
            var cvs = FindResource("AppsCvs") as CollectionViewSource;
            cvs?.View?.Refresh();
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Every application shows while no search text is set.
            e.Accepted = !DataFilter.IsActive || AppDataFilter.IsMatch(e.Item as AppVM, DataFilter.SearchString);
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            // The inequality check ends the round trip with LVApps_SelectionChanged: a click on
            // app A sets SelectedNode to A, the event comes back here, and A is already selected.
            if (MainVM.Current.SelectedNode is AppVM app && LVApps.SelectedItem != app)
            {
                LVApps.SelectedItem = app;
                // An app that the filter hides is not in the list, so the selection stays empty
                // and nothing is scrolled.
                if (LVApps.SelectedItem != null)
                    LVApps.ScrollIntoView(app);
            }
        }

        private void LVApps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only applications are passed on; an emptied selection leaves SelectedNode as it was.
            if (LVApps.SelectedItem is AppVM app)
                MainVM.Current.SelectedNode = app;
        }

        private void LVApps_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LVApps.ContextMenu.Items.Clear();
            MainVM.Current.AddContextMenuItems(this, LVApps.ContextMenu, LVApps.SelectedItems.OfType<AppVM>().ToList());
            // With no items at all, handling the event keeps an empty menu from opening.
            if (LVApps.ContextMenu.Items.Count == 0)
                e.Handled = true;
        }

        /// <summary>
        /// Stores the selected applications with their tags in the application database, under
        /// the id of this user.
        /// </summary>
        private void BtnAddToAppDb_Click(object sender, RoutedEventArgs e)
        {
            var apps = LVApps.SelectedItems.OfType<AppVM>().ToList();
            if (apps.Count == 0)
                return;

            // One try surrounds the whole loop, so an exception stops at the failing app and the
            // apps after it are not stored.
            try
            {
                // Worked out once and given to every stored entry.
                var userId = AppDatabase.GetUserIdFromString(Environment.UserName);
                foreach (var app in apps)
                {
                    var entry = AppDatabase.AppVM2AdApp(app);
                    entry.App.UserId = userId;
                    AppDatabase.AddAppToDb(MainVM.Current.AppDbPath, entry);
                }
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void BtnAppDbTags_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new AppDbTagViewer { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void BtnUpdateFromAppDb_Click(object sender, RoutedEventArgs e)
        {
            // The updater dialog opens only while a client is active.
            if (Client == null)
                return;

            try
            {
                new UpdatorApDbToAppList { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }
}
