/*
 * Drives a window for maintaining the statistics database held by the connected client: it
 * summarises the database, lists its applications and starts delete, merge, delete-by-time, import
 * and relocate operations. Each operation fills the shared _values object with an SMType and its
 * parameters, shows a modal Page2_Progress dialog built from it, and then calls
 * GetStatsDbFileInfo. That method runs a GetDBInfo pass through the same dialog and rebuilds
 * appDataList from the returned Stats2DbInfo. The list view uses the collection's default view,
 * which carries the text filter and the column sort. The rows selected there decide which
 * applications the delete and merge steps receive.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLInterop;
using CoreLib.Process;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Interop;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// Interaction logic for StatsMngWindow.xaml
    /// </summary>
    public partial class StatsMngWindow : Window,INotifyPropertyChanged
    {
        #region Public Props
        /// <summary>
        /// Rows shown in the list view; GetStatsDbFileInfo clears and refills them, so every
        /// operation replaces all row objects with new ones.
        /// </summary>
        public ObservableCollection<StatsAppData> appDataList { get; set; }
        public string AppListInfoText { get; set; }
        #endregion
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        // Create the RaisePropertyChanged method to raise the event
        private void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber detaching between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Only the delete and merge handlers set _state.Type, and they copy it straight into
        /// _values.Type, which is what the progress dialog receives.
        /// </summary>
        StatsManagerState _state = new StatsManagerState();
        /// <summary>
        /// One parameter object is reused for every Page2_Progress call, and its fields are never
        /// reset, so values set by one operation remain until another overwrites them, e.g. AppList
        /// stays filled after a delete.
        /// </summary>
        StatsManagerValues _values = new StatsManagerValues();

        StatsDbFileInfo _dbInfo = new StatsDbFileInfo();
        Stats2DbInfo _dbInfo2 = new Stats2DbInfo();

        /// <summary>
        /// Path handed to the NL4 import; it is filled from the client model on load or from the
        /// file picker, and the import button is enabled in this class only at those two points.
        /// </summary>
        string _NL4DBLocation = "";

        /// <summary>
        /// GetStatsDbFileInfo resets both dates to the database's first data time and raises
        /// PropertyChanged for each, so their bindings update.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.Now;
        public DateTime EndTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Copied into _values for the delete-by-time operation; if both flags are false,
        /// BtnDeleteByTime_Click shows an error and stops.
        /// </summary>
        public bool DelTrnData { get; set; } = true;
        public bool DelCnnData { get; set; } = true;

        #region Constructors
        /// <summary>
        /// The collection exists before DataContext is set, so the list's binding never sees null;
        /// the database work waits for Loaded, when the named controls and the owner window are
        /// available.
        /// </summary>
        public StatsMngWindow()
        {
            appDataList = new ObservableCollection<StatsAppData>();
            InitializeComponent();
            DataContext = this;
            Loaded += StatsMngWindow_Loaded;
        }
        #endregion

        #region Load App state
        /// <summary>
        /// Without an active client the window shows an error and closes at once. Otherwise it
        /// fills the NL4 import path and the stats folder from the client model, and enables import
        /// only when an NL4 folder name is known. GetStatsDbFileInfo runs afterwards even if the
        /// try block failed.
        /// </summary>
        private void StatsMngWindow_Loaded(object sender, RoutedEventArgs e)
        {

            if (MainVM.Current.ActiveClient == null)
            {
                UIHelper.ShowError(System.Windows.Application.Current.MainWindow, "Sorry, but Client is not connected to a Service.");
                Close();
                return;
            }

            try
            {
                if (!String.IsNullOrEmpty(MainVM.Current.ActiveClient.Model.StatsFolderNameNL4))
                {
                    TxtBoxNL4StatsLocation.Text = _NL4DBLocation = MainVM.Current.ActiveClient.Model.StatsFolderNameNL4;

                    BtnImportNL4DB.IsEnabled = true;
                }
                else
                {
                    // The localized message is a format string whose placeholder receives the "not
                    // available" text.
                    TxtBoxNL4StatsLocation.Text = string.Format(LangExtension.GetString("StatsMngNL4LocationMsg"), LangExtension.GetString("GlobalNA"));
                }
                
                TxtBoxStatsLocation.Text = MainVM.Current.ActiveClient.Model.StatsFolderName;

                Closed += StatsMngWindow_Closed;
                AppListMsg = LangExtension.GetString("StatsMngNoAppSelected");

            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
                DialogResult = false;
            }

            GetStatsDbFileInfo();
        }

        private void StatsMngWindow_Closed(object sender, EventArgs e)
        {
            if (MainVM.Current.ActiveClient == null)
            {
                return;
            }
        }
        #endregion
        #region PROPS

        string _appListMsg = "";
        /// <summary>
        /// PropertyChanged is raised only when the text actually changes, so assigning the same
        /// message again causes no binding refresh.
        /// </summary>
        public string AppListMsg
        {
            get
            {
                return _appListMsg;
            }
            set
            {
                if (value != _appListMsg)
                {
                    _appListMsg = value;
                    RaisePropertyChanged(nameof(AppListMsg));
                }
            }
        }
        #endregion PROPS
        #region OnStatsResult
        /// <summary>
        /// Builds rows from the first entry of res.Results only; an empty Results list would throw
        /// at index 0. Traffic in each direction is the plain bytes plus the OH bytes, divided by
        /// ByteValueConverter.MegabyteSize and rounded to two places.
        /// </summary>
        private void OnStatsResult(StatsResultList res, bool DoFileCheck)
        {
            // show stats
            appDataList.Clear();

            var tmp = res.Results[0].Values;

            foreach (var r in tmp)
            {
                StatsAppData m = new StatsAppData();

                m.Checked = false;
                m.Path = r.X.Description.DescString;
                // With DoFileCheck false every row gets Exists = false; the literal path "system"
                // counts as existing without a file-system check.
                m.Exists = DoFileCheck ? File.Exists(m.Path) || m.Path == "system" : false;
                m.DataIn = Math.Round(((r.Y.DataIn + r.Y.DataInOH) / ByteValueConverter.MegabyteSize), 2);
                m.DataOut = Math.Round(((r.Y.DataOut + r.Y.DataOutOH) / ByteValueConverter.MegabyteSize), 2);
                // Size comes from row counts times the fixed factors 48 and 72, e.g. 1000 V4 rows
                // and 500 V6 rows give 48000 + 36000 = 84000 bytes before the division and
                // rounding to three places.
                m.DiskSpace = Math.Round(((long)(r.RowCountV4 * 48 + r.RowCountV6 * 72) / ByteValueConverter.MegabyteSize), 3);

                // Rounding turns very small sizes into 0, so a floor of 0.001 gives every row a
                // non-zero size.
                m.DiskSpace = m.DiskSpace > 0 ? m.DiskSpace : 0.001;

                appDataList.Add(m);
            }
        }
        #endregion
        #region GetStatsDbFileInfo
        /// <summary>
        /// Disables the main grid, runs a GetDBInfo pass in a modal progress dialog and waits for
        /// it to close, then rebuilds the summary fields and appDataList from the result before
        /// enabling the grid again. Every operation handler calls this afterwards.
        /// </summary>
        public void GetStatsDbFileInfo()
        {
            if (MainVM.Current.ActiveClient == null)
            {
                return;
            }

            grdMain.IsEnabled = false;

#pragma warning disable CS0618 // Type or member is obsolete
            _values.Type = SMType.GetDBInfo;

            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete


            // The list is refilled from this summary; GetStatsDbFileInfo runs again after each operation.
            appDataList.Clear();

            // A null DBInfo means no summary came back: the dates show "not available", the size
            // shows 0 MB and the list stays empty.
            if (Page_2.DBInfo == null)
            {
                LastTransfer.Text = FirstTransfer.Text = LangExtension.GetString("GlobalNA");
                DbSize.Text = "0 MB";
                DbLocation.Text = MainVM.Current.ActiveClient.Model.StatsFolderName;
            }
            else
            {
                _dbInfo2 = Page_2.DBInfo;

                // The unit is chosen by size: over 2^30 bytes uses GB, over 2^20 uses MB, anything
                // else KB. For example, 5,368,709,120 bytes gives "5 GB", 1,572,864 gives "1.5
                // MB", and exactly 1,048,576 is not over the limit and shows as "1024 KB".
                ulong raw = _dbInfo2.FileSize;
                string res = "";
                double mult = 1;
                string SizeType = "";

                if (raw > 1073741824)
                {
                    mult = 1073741824;
                    SizeType = "GB";
                }
                else if (raw > 1048576)
                {
                    mult = 1048576;
                    SizeType = "MB";
                }
                else
                {
                    mult = 1024;
                    SizeType = "KB";
                }

                // The trailing space in the format string separates the number from the unit.
                res = (raw / mult).ToString("0.## ") + SizeType;

                // Both dates start at the first recorded data, so anything bound to StartTime and
                // EndTime opens on the start of the database's range.
                EndTime = StartTime = _dbInfo2.FirstData;
                RaisePropertyChanged(nameof(StartTime));
                RaisePropertyChanged(nameof(EndTime));
                FirstTransfer.Text = _dbInfo2.FirstData.ToLongDateString();
                LastTransfer.Text = _dbInfo2.LastData.ToLongDateString();
                DbSize.Text = res;
                DbLocation.Text = _dbInfo2.Path;

                if (_dbInfo2.Apps != null)
                {
                    // Snapshot of the client's application view models, searched once per database
                    // app to attach a display name.
                    var AppVM = MainVM.Current.ActiveClient.Apps.ToList();

                    foreach (Stats2DbApp a in _dbInfo2.Apps)
                    {
                        AppId appId;
                        StatsAppData m = new StatsAppData();

                        m.Checked = false;
                        m.Path = a.Path;
                        m.Exists = File.Exists(m.Path) || m.Path == "system";
                        m.DataIn = 0;
                        m.DataOut = 0;
                        m.DiskSpace = 0;

                        m.Id = a.Id;
                        m.Sid = a.Sid;

                        // Apps with a Sid are matched by an AppId built from the path and the
                        // parsed Sid. The service name is looked up from the Sid bytes only when
                        // parsing gives a non-null result.
                        if (m.Sid != null)
                        {
                            var s = NetLimiter.Service.Sid.FromString(a.Sid);

                            if (s != null)
                            {
                                m.SidName = AppIdHelper.GetSvcNameFromSid(s.Bytes);
                            }

                            appId = new AppId(a.Path, s);
                        }
                        else
                        {
                            appId = new AppId(a.Path);
                        }

                        // Find returns null for apps the client doesn't know; their Desc stays
                        // unset, and the filter then matches them on Path alone.
                        var app = AppVM.Find(x => x.AppId.Equals(appId));

                        if (app != null)
                        {
                            m.Desc = app.Name;
                            // The suffix marks a service, a store app or both; any other app keeps
                            // the bare name.
                            if (app.IsService && app.IsStoreApp)
                            {
                                m.Desc = m.Desc + " (Service and StoreApp)";
                            }
                            else if (app.IsService)
                            {
                                m.Desc = m.Desc + " (System service)";
                            }
                            else if (app.IsStoreApp)
                            {
                                m.Desc = m.Desc + " (StoreApp)";
                            }
                        }

                        appDataList.Add(m);
                    }
                    
                    // The filter is attached to the collection's default view;
                    // TxtBoxFilter_TextChanged only refreshes that view. When Apps is null this
                    // step is skipped.
                    CollectionViewSource.GetDefaultView(appDataList).Filter = AppFilter;
                }
            }
            grdMain.IsEnabled = true;

        }
        #endregion GetStatsDbFileInfo

        #region Events

        #region txtBoxUpdateTime
        /// <summary>
        /// Rejects any typed chunk that doesn't parse as an unsigned integer, so letters, signs and
        /// decimal points never reach the text box.
        /// </summary>
        private void TxtBoxUpdateTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!uint.TryParse(e.Text, out uint result))
            {
                e.Handled = true;
            }
        }
        #endregion
        #region lvAppListColumnHeaderClick

        private GridViewColumnHeader _sortColumn;
        private System.ComponentModel.ListSortDirection _sortDirection;

        /// <summary>
        /// A click sorts by the column's binding path: clicking the same column again flips the
        /// direction, and a new column starts ascending. Headers with empty text, and clicks that
        /// did not land on a column header, are ignored.
        /// </summary>
        private void lvAppListColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Verify that this is a header that was clicked
            if (e.OriginalSource is GridViewColumnHeader header && header.Column != null &&
                (string)((GridViewColumnHeader)e.OriginalSource).Column.Header != "")
            {
                // If clicking on the same column, change the sort order
                if (_sortColumn == header)
                {
                    _sortDirection = _sortDirection == System.ComponentModel.ListSortDirection.Ascending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
                }
                else
                {
                    if (_sortColumn != null)
                    {
                        // Remove arrow from previously sorted header 
                        _sortColumn.Column.HeaderTemplate = null;
                        // Subtracting 20 undoes the widening that was applied when this column
                        // became the sorted one.
                        _sortColumn.Column.Width = _sortColumn.ActualWidth - 20;
                    }
                    // Store the new sort information for the next call of this event
                    _sortColumn = header;
                    _sortDirection = ListSortDirection.Ascending;
                    // The extra 20 gives the arrow template room in the header.
                    header.Column.Width = header.ActualWidth + 20;
                }

                // Change the header Template to include an arrow - don't just change the sort property because there are no sort arrows on grid views by default
                if (_sortDirection == ListSortDirection.Ascending)
                {
                    // The arrow templates are looked up in this window's resources; a missing key
                    // yields null, and the header then shows no template.
                    header.Column.HeaderTemplate = Resources["ArrowUp"] as DataTemplate;
                }
                else
                {
                    header.Column.HeaderTemplate = Resources["ArrowDown"] as DataTemplate;
                }

                // Columns without a DisplayMemberBinding leave the sort path empty.
                string SortByValueName = string.Empty;

                // Sort the currently sorted column descriptions
                if (_sortColumn.Column.DisplayMemberBinding is System.Windows.Data.Binding binding)
                {
                    SortByValueName = binding.Path.Path;
                }

                // Apply the view
                var view = CollectionViewSource.GetDefaultView(lvAppList.ItemsSource);
                // Clearing first keeps a single sort level, so each click replaces the previous
                // ordering.
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new System.ComponentModel.SortDescription(SortByValueName, _sortDirection));
            }
        }
        #endregion
        #endregion

        uint _selectedAppsNum;
        private void UpdateAppListInfoText()
        {
            if (_selectedAppsNum > 0)
            {
                AppListInfoSelectedAppsNum.Text = string.Format(LangExtension.GetString("StatsMngSelAppsNum"), _selectedAppsNum);
                ApplistSelectionInfo.Visibility = Visibility.Visible;
            }
            else
            {
                AppListInfoSelectedAppsNum.Text = LangExtension.GetString("StatsMngNoAppSelected");
            }

        }

        private void UpdateSelectedAppsCount()
        {
            // Unselect and delete need at least one selected row; merge needs at least two.
            BtnUnselectAll.IsEnabled
                = BtnDeleteStats.IsEnabled
                = lvAppList.SelectedItems.Count > 0;

            BtnMergeStats.IsEnabled = lvAppList.SelectedItems.Count > 1;

            if (lvAppList.SelectedItems.Count > 0)
            {
                // The localized text is a format string that receives the selected count.
                AppListMsg = string.Format(LangExtension.GetString("StatsMngSelAppsNum"), lvAppList.SelectedItems.Count);
            }
            else
            {
                AppListMsg = LangExtension.GetString("StatsMngNoAppSelected");
            }
        }
        private void DeSelectAll()
        {
            // Clearing SelectedItems raises SelectionChanged, which also updates the buttons; the
            // direct call keeps them in step either way.
            lvAppList.SelectedItems.Clear();
            UpdateSelectedAppsCount();
        }
        private void DeSelectAll_Click(object sender, RoutedEventArgs e)
        {
            DeSelectAll();
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }
        private void CopyAppListFromListView()
        {
            // New lists are built for each operation so earlier selections don't carry over; Path
            // and Id entries stay index-aligned, one pair per selected row.
            _values.AppList = new List<string>();
            _values.AppIdList = new List<long>();


            foreach (StatsAppData p in lvAppList.SelectedItems)
            {
                _values.AppList.Add(p.Path);
                _values.AppIdList.Add(p.Id);
            }
        }
        private void BtnDeleteStats_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the confirmation leaves _values and the list untouched.
            if (!UIHelper.ShowConfirmation(this,LangExtension.GetString("StatsDeleteSelectedAppsMsg"))){ return; };

            // After confirmation, the selected paths and ids go to a Delete pass, and the list is
            // rebuilt from a fresh summary.
            CopyAppListFromListView();

            _state.Type = SMType.Delete;
            _values.Type = _state.Type;

            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();

            GetStatsDbFileInfo();
        }

        private void BtnMergeStats_Click(object sender, RoutedEventArgs e)
        {

            // Page1_AppSelection receives the selected rows as candidates and returns the chosen
            // target in SelectedAppForMerge. Cancelling there, or at the confirmation, stops
            // before _values is changed.
            var Page_1 = new Page1_AppSelection();

            Page_1.Owner = Window.GetWindow(this);
            Page_1.WindowStartupLocation = Page_1.Owner.WindowStartupLocation;

            Page_1.appDataList = new ObservableCollection<StatsAppData>();

            foreach (StatsAppData p in lvAppList.SelectedItems)
            {
                Page_1.appDataList.Add(p);
            }

            var dlgResult = (Page_1.ShowDialog() == true);

            if (!dlgResult)
            {
                return;
            }

            if (!UIHelper.ShowConfirmation(this, string.Format(LangExtension.GetString("StatsMngMergeDataForAppMsg"), Page_1.SelectedAppForMerge.File)))
            {
                return;
            }

            _state.Type = SMType.Merge;
            _values.Type = _state.Type;
            _values.MergeApp = Page_1.SelectedAppForMerge.Path;
            _values.MergeAppId = Page_1.SelectedAppForMerge.Id;

            // The source list is the whole selection, so it includes the target row as well.
            CopyAppListFromListView();

            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();

            GetStatsDbFileInfo();
        }

        private void lvAppList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedAppsCount();
        }

        private void BtnDeleteStatsWholeDB_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation the whole database goes through a DeleteDatabase pass, and the
            // summary is then read again.
            if (!UIHelper.ShowConfirmation(this, LangExtension.GetString("StatsMngDeleteAllDataMsg"))) { return; };

#pragma warning disable CS0618 // Type or member is obsolete
            _values.Type = SMType.DeleteDatabase;

            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete

            GetStatsDbFileInfo();

        }

        private void BtnDeleteByTime_Click(object sender, RoutedEventArgs e)
        {

            // Checks run in this order: start after end, then no data kind chosen, then no client.
            // Each failed check returns before anything changes, and either picker may be left
            // empty.
            if (dpStart.Value.HasValue && dpEnd.Value.HasValue)
            {
                if (dpStart.Value.Value > dpEnd.Value.Value)
                {
                    UIHelper.ShowError(this, LangExtension.GetString("StatsMngDeleteTimeErrorStartEnd"));
                    return;
                }
            }

            if (!DelCnnData && !DelTrnData)
            {
                UIHelper.ShowError(this, LangExtension.GetString("StatsMngDeleteTimeErrorNoDataSelected"));
                return;
            }

            if (MainVM.Current.ActiveClient == null)
            {
                return;
            }

            // GetStatsDbFileInfo re-enables the grid when it finishes; the last line of this
            // handler does the same.
            grdMain.IsEnabled = false;

#pragma warning disable CS0618 // Type or member is obsolete
            _values.Type = SMType.DeleteDataByTime;
            // The pickers hold local time; the range is passed on in UTC. An empty picker leaves
            // its end of the range open.
            _values.Start = (dpStart.Value ?? DateTime.MinValue).ToUniversalTime();
            _values.End = (dpEnd.Value ?? DateTime.MaxValue).ToUniversalTime();
            _values.DelCnnData = DelCnnData;
            _values.DelTrnData = DelTrnData;

            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete

            GetStatsDbFileInfo();

            grdMain.IsEnabled = true;
        }

        private void BtnSelectNL4DBLocation_Click(object sender, RoutedEventArgs e)
        {
            // Picking a file only records it as the NL4 path and enables import; nothing is read
            // until BtnImportNL4DB_Click runs. Picking the same path again changes nothing.
            var dlg = new OpenFileDialog();
            dlg.InitialDirectory = MainVM.Current.ActiveClient.Model.StatsFolderName;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (_NL4DBLocation != dlg.FileName)
                {
                    try
                    {
                        _NL4DBLocation = TxtBoxNL4StatsLocation.Text = dlg.FileName;
                        BtnImportNL4DB.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        UIHelper.ShowError(this, ex);
                    }
                }
            }
        }

        private void BtnImportNL4DB_Click(object sender, RoutedEventArgs e)
        {
            if (MainVM.Current.ActiveClient == null)
            {
                return;
            }

            // The confirmation text includes the path about to be imported.
            if (!UIHelper.ShowConfirmation(this, string.Format(LangExtension.GetString("StatsMngToolsImportDBTWarning"), _NL4DBLocation))) { return; };

            grdMain.IsEnabled = false;

#pragma warning disable CS0618 // Type or member is obsolete
            _values.Type = SMType.ImportNL4DB;
            _values.NL4DBLocation = _NL4DBLocation;
            // An unchecked or indeterminate box counts as false.
            _values.IsImpNL4 = ChkBoxImpNL4.IsChecked ?? false;
            _values.ImpCnnData = ChkBoxImpCnnData.IsChecked ?? false;
            _values.ImpTrnData = ChkBoxImpTrnData.IsChecked ?? false;


            var Page_2 = new Page2_Progress(_values);

            Page_2.Owner = Window.GetWindow(this);
            Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
            Page_2.ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete

            GetStatsDbFileInfo();

            grdMain.IsEnabled = true;

        }

        private void BtnChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            if (MainVM.Current.ActiveClient == null)
            {
                return;
            }

            var dlg = new FolderBrowserDialog();
            // Choosing the current folder again does nothing. Otherwise the progress dialog does
            // the relocation, with the moving of files controlled by ChkMoveDbFiles.
            dlg.SelectedPath = MainVM.Current.ActiveClient.Model.StatsFolderName;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (MainVM.Current.ActiveClient.Model.StatsFolderName != dlg.SelectedPath)
                {
                    try
                    {
                        grdMain.IsEnabled = false;

                        
#pragma warning disable CS0618 // Type or member is obsolete
                        _values.Type = SMType.ChangeLocation;
                        _values.NewDBLocation = dlg.SelectedPath;
                        _values.MoveDBFile = ChkMoveDbFiles.IsChecked.Value;


                        var Page_2 = new Page2_Progress(_values);

                        Page_2.Owner = Window.GetWindow(this);
                        Page_2.WindowStartupLocation = Page_2.Owner.WindowStartupLocation;
                        Page_2.ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete

                        // Both location fields are read back from the client model rather than
                        // from the chosen path, so they show whatever location the model holds
                        // after the operation.
                        DbLocation.Text = TxtBoxStatsLocation.Text = MainVM.Current.ActiveClient.Model.StatsFolderName;

                        GetStatsDbFileInfo();

                        grdMain.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        UIHelper.ShowError(this, ex);
                    }
                }
            }
        }

        private void BtnOpenStatsFolder_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to open the folder is shown in an error dialog and does not propagate.
            try
            {
                // Opens the folder in the shell.
                ProcessHelper.RunLink(MainVM.Current.ActiveClient.Model.StatsFolderName);
            }
            catch (Exception xe)
            {
                UIHelper.ShowError(this, xe);
            }
        }
        #region AppFilter
        /// <summary>
        /// Empty filter text shows every row. Otherwise a row passes when its Path, or its Desc if
        /// set, contains the text regardless of case, e.g. "edit" matches C:\Tools\Editor.exe.
        /// </summary>
        private bool AppFilter(object item)
        {
            if (string.IsNullOrEmpty(txtBoxFilter.Text))
            {
                return true;
            }
            else
            {
                return ((item as StatsAppData).Path.IndexOf(txtBoxFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0
                    || ((item as StatsAppData).Desc != null && (item as StatsAppData).Desc.IndexOf(txtBoxFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }
        #endregion
        private void TxtBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // AppFilter reads txtBoxFilter.Text each time it runs, so Refresh is enough to apply
            // the new text.
            CollectionViewSource.GetDefaultView(lvAppList.ItemsSource).Refresh();
        }


    }
}
