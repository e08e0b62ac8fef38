/*
 * The panel follows the main window's selected node and active client. Each change, the time
 * selector and Refresh all call Reload, which sends a new log request to the client; the results
 * come back in OnCnnEventLogUpdate. New rows get their locations and host names from
 * IpDataUpdater, and those results are matched back to the rows by address. Each request's name is
 * used as the updater's stamp, so results of an older request are dropped both inside the updater
 * and in OnDataAcquired. The handlers move their work onto the Dispatcher, since the updater
 * raises results on its worker threads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Locktime.Wpf.Controls;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLClientApp.Options;

namespace NLClientApp.CnnHistory
{
    /// <summary>
    /// Connection history panel: the connections of the node selected in the main window in the
    /// chosen time range, from the service's connection log; host names and locations are looked
    /// up in the background. The columns shown follow CnnHistSettings.
    /// </summary>
    public partial class CnnHistory : UserControl, IModule
    {
        /// <summary>
        /// At most two lookup threads run at the same time.
        /// </summary>
        private readonly IpDataUpdater _updater = new IpDataUpdater(2);
        private NLClientVM _client;

        private readonly CnnHistVM ViewModel = new CnnHistVM();

        public CnnHistory()
        {
            InitializeComponent();
            DataContext = ViewModel;
            // The columns are built here, so the grid has them before the module is first started.
            ApplySettings();
        }

        void IModule.OnStarted()
        {
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
            MainVM.Current.ActiveClientChanged += OnActiveClientChanged;
            ViewModel.TimeSelector.TimeSelectionChanged += OnTimeSelectionChanged;
            CnnHistSettings.Default.SettingsChanged += OnSettingsChanged;
            _updater.DataAcquired += OnDataAcquired;
            SetClient(MainVM.Current.ActiveClient);
            ShowNode(MainVM.Current.SelectedNode);
        }

        void IModule.OnIsShownChanged(bool isShown)
        {
        }

        void IModule.OnStopped()
        {
            MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
            MainVM.Current.ActiveClientChanged -= OnActiveClientChanged;
            ViewModel.TimeSelector.TimeSelectionChanged -= OnTimeSelectionChanged;
            CnnHistSettings.Default.SettingsChanged -= OnSettingsChanged;
            _updater.DataAcquired -= OnDataAcquired;
            // Detaches the log handler from the last client.
            SetClient(null);
            // Drops the queued lookups of the current request.
            if (ViewModel.RequestName != null)
                _updater.RemoveStamp(ViewModel.RequestName);
        }

        private void SetClient(NLClientVM client)
        {
            // The previous client is unhooked first, so updates from a client that is no longer
            // active stop reaching the panel.
            if (_client != null)
                _client.Model.CnnEventLogUpdate -= OnCnnEventLogUpdate;
            _client = client;
            if (_client != null)
                _client.Model.CnnEventLogUpdate += OnCnnEventLogUpdate;
        }

        private void ShowNode(object node)
        {
            ViewModel.SetNode(node);
            Reload();
        }

        private void Reload()
        {
            // Removing the old request's stamp first drops its queued lookups and makes its late
            // results ignored.
            if (ViewModel.RequestName != null)
                _updater.RemoveStamp(ViewModel.RequestName);

            CnnLogEventFilter request = ViewModel.NewRequest();
            // Without a client the new request is built but not sent, and no stamp is added for
            // it.
            if (_client == null)
                return;

            // The stamp is added before sending, so lookups queued by the first update are
            // accepted.
            _updater.AddStamp(request.Name);
            try
            {
                _client.Model.GetCnnLog(request);
            }
            catch (Exception ex)
            {
                Core.UIHelper.ShowError(this, ex);
            }
        }

        private void OnCnnEventLogUpdate(object sender, CnnEventLogUpdateEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var added = ViewModel.Add(e);
                // A null result leaves nothing to look up or resize.
                if (added == null)
                    return;
                // A result fills every row of its address, so each address is looked up once.
                foreach (var rows in added.GroupBy(x => x.Ip))
                {
                    // The task carries the update's name as its stamp; AddTask ignores it unless
                    // that name is still a live stamp. Three rows with the same address, one of
                    // them without a host name, give one Location task and one Hostname task.
                    _updater.AddTask(0, rows.Key, null, IpDataUpdaterTaskType.Location, e.Name);
                    if (rows.Any(x => x.Hostname == null))
                        _updater.AddTask(0, rows.Key, null, IpDataUpdaterTaskType.Hostname, e.Name);
                }
                AutoResizeColumns();
            }));
        }

        private void OnDataAcquired(object sender, IpDataUpdaterEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Catches a result raised after its request was replaced but before the stamp was
                // removed.
                if (e.Stamp != ViewModel.RequestName)
                    return;
                foreach (CnnHistItem row in ViewModel.Items.Where(x => x.Ip.Equals(e.Ip)))
                {
                    // Country "France" with town "Lyon" shows as "France (Lyon)"; an empty town
                    // shows only "France".
                    if (e.Type == IpDataUpdaterTaskType.Hostname && e.Hostname != null)
                        row.Hostname = e.Hostname;
                    else if (e.Type == IpDataUpdaterTaskType.Location && e.Location != null)
                        row.Location = string.IsNullOrEmpty(e.Location.Town) ? e.Location.Country : e.Location.Country + " (" + e.Location.Town + ")";
                }
            }));
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            ShowNode(MainVM.Current.SelectedNode);
        }

        private void OnActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            // Uses the client from the event arguments and reloads on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetClient(e.NewClient);
                Reload();
            }));
        }

        private void OnTimeSelectionChanged(object sender, EventArgs e)
        {
            Reload();
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            ApplySettings();
        }

        private void ApplySettings()
        {
            gvHistory.Columns.Clear();
            // Columns are visited in enum order up to ColumnNum; each one binds to the row
            // property named after its enum value.
            for (CnnHistColumn col = 0; col < CnnHistColumn.ColumnNum; col++)
            {
                if (CnnHistSettings.Default.IsColumnVisible(col))
                    gvHistory.Columns.Add(new GridViewColumn { Header = CnnHistVM.GetColumnName(col), DisplayMemberBinding = new Binding(col.ToString()) });
            }
        }

        /// <summary>Fits the columns to their contents, unless the options say to keep the widths.</summary>
        private void AutoResizeColumns()
        {
            if (CnnHistSettings.Default.DontAutoResizeColumns)
                return;
            foreach (GridViewColumn column in gvHistory.Columns)
            {
                // Setting the width to NaN sizes the column to its contents only when it changes.
                column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void BtnOptions_Click(object sender, RoutedEventArgs e)
        {
            // Opens modally on the connection history page of the options.
            OptionsWindow optionsDialog = new OptionsWindow();
            optionsDialog.ViewModel.Select("ClientCnnHistory");
            optionsDialog.Owner = Window.GetWindow(this);
            optionsDialog.ShowDialog();
        }
    }
}
