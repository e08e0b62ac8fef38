/*
 * Window that shows available application and Ip2Loc database versions. From it the user can open
 * an item's info link, download and launch an installer, download and install a newer database, or
 * record versions to ignore. With no view model given, it first shows an empty VersionCheckerVM,
 * loads the real one on a thread-pool thread, and posts it back through the captured UI
 * SynchronizationContext to become the DataContext. Database download completion queues the
 * install on another pool thread, and that thread posts an error string back for display. Status
 * text reaches the view model through DataContext, while installer progress sets the progress bar
 * directly.
 */
using CoreLib;
using CoreLib.Process;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.VersionChecker;
using NLClientApp.Core.ViewModels;
using NLInfoTools;
using System.Linq;
using NLInfoToolsLib.Helpers;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Locktime.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.VersionChecker
{
    /// <summary>
    /// Interaction logic for VersionCheckerWindow.xaml
    /// </summary>
    public partial class VersionCheckerWindow : NotifWindow
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created only by InitFileUpdater, and it stays null unless the active client is local and
        /// Ip2Loc version data exists.
        /// </summary>
        NLInfoToolsLib.Helpers.FileUpdater Ip2LocUpdater;
        /// <summary>
        /// Holds the task of the most recent installer download; each new download overwrites it.
        /// </summary>
        private Task asyncTask;

        public VersionCheckerWindow(VersionCheckerVM vm)
        {
            // InitInternal runs first so DataContext is already set when the markup is built.
            InitInternal(vm);
            InitializeComponent();
        }

        public VersionCheckerWindow()
        {
            InitInternal(null);
            InitializeComponent();
        }

        private void InitFileUpdater(NLInfoTools.Ip2LocVersions vers)
        {
            if (MainVM.Current.ActiveClient != null && MainVM.Current.ActiveClient.Model.IsLocalhost && vers != null)
            {
                Ip2LocUpdater = new FileUpdater(MainVM.Current.ActiveClient.Model.Ip2LocFolderName, NLInfoTools.Ip2Location.GetDefaultRemotePath());
                Ip2LocUpdater.Init(vers);
            }
        }

        private void InitInternal(VersionCheckerVM vm)
        {
            Logger.Debug("Version checker running");

            if (vm == null)
            {
                vm = new VersionCheckerVM();
                // Current is captured on the constructing thread and passed as state, because the
                // pool thread needs it to post the loaded model back.
                ThreadPool.QueueUserWorkItem(LoadAsyn, SynchronizationContext.Current);
            }
            else
            {
                InitFileUpdater(vm.Ip2LocVers);
            }

            DataContext = vm;
        }

        private void LoadAsyn(object state)
        {
            var context = state as SynchronizationContext;
            var data = VersionCheckerLoader.Load(true);

            // The updater is built here on the pool thread, before the loaded model is posted.
            InitFileUpdater(data.Ip2LocVers);

            // Post queues OnLoaded on the captured context, so the DataContext swap happens there
            // rather than on the pool thread.
            context.Post(OnLoaded, data);
        }

        private void OnLoaded(object state)
        {
            var data = state as VersionCheckerVM;

            Logger.Debug("state={0}", data.State);

            DataContext = data;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; only an explicit true records ignored versions.
            if (CheckBoxIgnore.IsChecked.HasValue && CheckBoxIgnore.IsChecked.Value)
            {
                var data = DataContext as VersionCheckerVM;
                if (data != null)
                {
                    // Each item overwrites the setting for its kind. With two release items, the
                    // later one's version is the one kept.
                    foreach (var item in data.Items)
                    {
                        if (item.IsTesting)
                            VersionCheckerSettings.Default.IgnoredTestingVersion = item.Version;
                        else
                            VersionCheckerSettings.Default.IgnoredVersion = item.Version;
                    }

                    // The database version is recorded as ignored only when a newer remote version
                    // is actually offered.
                    if (data.Ip2LocVers != null && data.Ip2LocVers.IsNewVersionAvailable)
                    {
                        VersionCheckerSettings.Default.IgnoredLocDbVersion = data.Ip2LocVers.Remote.Version.Version.ToString();
                    }
                }
            }

            this.Close();
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn == null)
                return;

            // A button whose DataContext is not a VersionCheckerItem leaves item null, and the
            // click does nothing.
            var item = btn.DataContext as VersionCheckerItem;

            if (item != null)
            {
                try
                {
                    ProcessHelper.RunLink(item.InfoLink);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn == null)
                return;

            var item = btn.DataContext as VersionCheckerItem;
            var data = DataContext as VersionCheckerVM;
            if (item != null)
            {
                try
                {
                    data.NetLimiterDownloadProgressText = LangExtension.GetString("VersionCheckerLocUpdateDLInProgress");
                    // The file name is built from the temp folder plus the item's version, so
                    // version 5.0 ends in "-5.0.exe". Wc_DownloadFileCompleted later launches this
                    // same path.
                    TempPathFile = Path.GetTempPath() + "\\netlimiter-" + item.Version + ".exe";
                    data.IsProductDownloadInProgress = true;
                    // Starts the transfer without waiting. The outcome arrives in
                    // Wc_DownloadFileCompleted, which also clears IsProductDownloadInProgress.
                    DownloadFileAsync(item);
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(this, ex);
                }
            }
        }

        public bool FileDownloaded { get; private set; } = false;

        public string TempPathFile { get; set; }
        public bool DownloadFileAsync(VersionCheckerItem selectedItem)
        {
            using (System.Net.WebClient wc = new WebClientEx())
            {
                // Handlers are attached before the transfer starts so no progress or completion
                // event is missed.
                wc.DownloadProgressChanged += Wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += Wc_DownloadFileCompleted;

                var data = DataContext as VersionCheckerVM;
                try
                {

                    // Exceptions raised while starting the transfer land in the catch blocks
                    // below. Failures during the transfer arrive as e.Error in the completed
                    // handler instead.
                    asyncTask = wc.DownloadFileTaskAsync(selectedItem.DownloadLink, TempPathFile);
                    return (asyncTask != null);
                }

                catch (WebException ex)
                {
                    // WebException must be caught before the general Exception block; the reverse
                    // order does not compile.
                    Logger.Error(ex, "WebException in DownloadFileAsync.DownloadFileTaskAsync.");
                    data.NetLimiterDownloadProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), ex.Message);
                    FileDownloaded = false;
                }

                catch (Exception ex)
                {
                    Logger.Error(ex, "Error in DownloadFileAsync.DownloadFileTaskAsync.");
                    data.NetLimiterDownloadProgressText = String.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), ex.Message);
                    FileDownloaded = false;
                }
            }
            return false;
        }

        private void Wc_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            var data = DataContext as VersionCheckerVM;
            // On success the downloaded file is launched through ProcessHelper.RunLink, and a
            // launch failure sets FileDownloaded back to false.
            if (e.Error != null)
            {
                Logger.Error(e.Error, "Error in DownloadDataFileAsync/DownloadFileTaskAsync.");
                data.NetLimiterDownloadProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), e.Error.Message);
                FileDownloaded = false;
            }
            else
            {
                data.NetLimiterDownloadProgressText = LangExtension.GetString("VersionCheckerNLUpdateDLSuccess");
                FileDownloaded = true;
                try
                {
                    ProcessHelper.RunLink(TempPathFile);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error in Wc_DownloadFileCompleted.");
                    data.NetLimiterDownloadProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), ex.Message);
                    FileDownloaded = false;
                }
            }

            // Cleared on every path through the handler, whether the download failed, succeeded or
            // failed to launch.
            data.IsProductDownloadInProgress = false;
        }

        private void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Uses 64-bit math and falls back to 0 when no total size is known. For example,
            // 5,000,000 of 20,000,000 bytes gives 25.
            pbStatusNLDownload.Value = e.TotalBytesToReceive > 0 ? (int)(100L * e.BytesReceived / e.TotalBytesToReceive) : 0;
        }

        private void BtnDownloadIp2LocDB_Click(object sender, RoutedEventArgs e)
        {
            var data = (DataContext as VersionCheckerVM);

            data.Ip2LocDbIsUpdateInProgress = true;
            data.Ip2LocDbUpdateProgressText = LangExtension.GetString("VersionCheckerLocUpdateDLInProgress");
            // Handlers are subscribed on each click and removed in Upd_OnDownloadCompleted, so
            // each download runs with one pair attached.
            Ip2LocUpdater.OnDownloadCompleted += Upd_OnDownloadCompleted;
            Ip2LocUpdater.OnDownloadProgress += Upd_OnDownloadProgress;

            // A false return means the download did not start, and the message comes from the
            // updater's LastError.
            if (!Ip2LocUpdater.DownloadFileAsync())
            {
                data.Ip2LocDbUpdateProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), Ip2LocUpdater.LastError.InnerException.Message);
            }        
        }

        private void Upd_OnDownloadProgress(object sender, NLInfoToolsLib.Helpers.FileUpdaterProgressDownload e)
        {
            (DataContext as VersionCheckerVM).Ip2LocDbUpdateProgressPercentage = (int)(100L * e.DownloadedSize / e.TotalSize);
        }

        private void UpdateDbAsyn(object state)
        {
            var context = state as SynchronizationContext;
            // Installation runs off the UI context. A null result means success, and any other
            // string is an error message for OnDbUpdated.
            string error = MainVM.Current.ActiveClient.Model.InstallIp2LocDB(Ip2LocUpdater.TempPathFile);

            context.Post(OnDbUpdated, error);
        }

        private void Upd_OnDownloadCompleted(object sender, EventArgs e)
        {
            var data = (DataContext as VersionCheckerVM);
            if (Ip2LocUpdater.FileDownloaded)
            {
                data.Ip2LocDbUpdateProgressText = LangExtension.GetString("VersionCheckerLocUpdateDLSuccess");
                // The current context is handed to UpdateDbAsyn so it can post its result back
                // here.
                ThreadPool.QueueUserWorkItem(UpdateDbAsyn, SynchronizationContext.Current);
            }
            else
            {
                data.Ip2LocDbUpdateProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateDLError"), Ip2LocUpdater.LastError.InnerException.Message);
            }

            // Unsubscribing keeps a later click from stacking a second set of handlers on the same
            // updater.
            Ip2LocUpdater.OnDownloadCompleted -= Upd_OnDownloadCompleted;
            Ip2LocUpdater.OnDownloadProgress -= Upd_OnDownloadProgress;
        }

        private void OnDbUpdated(object o)
        {
            var state = (string)o;

            // A null string from InstallIp2LocDB means the install succeeded.
            if (state == null)
                (DataContext as VersionCheckerVM).Ip2LocDbUpdateProgressText = LangExtension.GetString("VersionCheckerLocUpdateSuccess");
            else
                (DataContext as VersionCheckerVM).Ip2LocDbUpdateProgressText = string.Format(LangExtension.GetString("VersionCheckerLocUpdateError"), state);
        }

        private void BtnOptions_Click(object sender, RoutedEventArgs e)
        {
            var optionsWin = new Options.OptionsWindow();
            // Preselects the options entry whose Id is ClientVersionChecker when it exists;
            // otherwise the window opens with nothing preselected here.
            var item = optionsWin.ViewModel.RootItem.All.FirstOrDefault(x => x.Id == "ClientVersionChecker");
            if (item != null)
            {
                item.IsSelected = true;
            }
            // Setting the owner keeps the options dialog above the window that hosts this one.
            optionsWin.Owner = Window.GetWindow(this);
            optionsWin.ShowDialog();
        }

        ~VersionCheckerWindow()
        {
        }
    }
}
