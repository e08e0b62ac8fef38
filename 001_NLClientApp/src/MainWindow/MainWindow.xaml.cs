using CoreLib.Process;
using Locktime.Wpf.Controls;
using Locktime.Wpf.Models;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// The main window: the menu, the service switches, the search box, the docked panels of the
    /// saved (or default) layout, the tray icon and the global hot keys that toggle rules.
    /// </summary>
    public partial class MainWindow : Window
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        const int WM_HOTKEY = 0x0312;
        const uint MOD_ALT = 0x1;
        const uint MOD_CONTROL = 0x2;
        const uint MOD_SHIFT = 0x4;
        const uint MOD_WIN = 0x8;

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static MainWindow Current { get; private set; }

        /// <summary>
        /// The firewall requests and their window (opened by the Blocker panel and the tray menu).
        /// </summary>
        public NLClientApp.FwrManager.FwrManager FwrManager { get; } = new NLClientApp.FwrManager.FwrManager();

        /// <summary>
        /// Set by the entry point from the /minimized switch before the application starts.
        /// </summary>
        public static bool StartMinimized { get; set; }

        System.Windows.Forms.NotifyIcon _trayIcon;
        bool _exiting;
        bool _saveSettingsOnClose = true;
        string _connectError;

        bool _hotkeysEnabled = true;
        IntPtr _hwnd;
        readonly Dictionary<int, string> _hotkeyRules = new Dictionary<int, string>();
        int _nextHotkeyId = 1;

        public MainWindow()
        {
            Current = this;
            UIHelper.MainWindow = this;

            // The layout asks the handler for its panels while the XAML loads, and the
            // licence-gated panels are offered only with a connected client, so both come first.
            Layout.ContentHandler = new LayoutContnentHandler();
            try
            {
                MainVM.Current.ConnectLocally(1, true);
            }
            catch (Exception ex)
            {
                _connectError = ex.Message;
            }

            InitializeComponent();
            InitLayoutProfileChooser();

            RestorePlacement();
            if (StartMinimized)
            {
                WindowState = WindowState.Minimized;
                ShowActivated = false;
            }

            MainVM.Current.ActiveClientChanged += MainVM_ActiveClientChanged;
            MainVM.Current.ClientStateChange += MainVM_ClientStateChange;
            MainVM.Current.RuleUpdated += MainVM_RuleUpdated;
            MainVM.Current.Notifications.CollectionChanged += Notifications_CollectionChanged;
            NLSettings.Default.PriorSaved += NLSettings_PriorSaved;

            Loaded += MainWindow_Loaded;
            UpdateClientState();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitTrayIcon();
            Modules.QuotaAlert.QuotaAlertManager.Start(this);
            UpdateNotifications();
            CheckForNewVersion();
            ShowSettingsV6Notif();

            // Started minimized with a tray icon, the window waits in the tray.
            if (StartMinimized && _trayIcon != null)
                Hide();

            if (_connectError != null)
                UIHelper.ShowWarning(this, LangExtension.GetString("AboutBoxFailedToConnectMessage") + "\n\n" + _connectError);
        }

        #region Client state

        private void MainVM_ActiveClientChanged(object sender, ActiveClientChangedEventArgs e)
        {
            UpdateClientState();
            if (_hotkeysEnabled)
                RegisterHotkeys();
        }

        private void MainVM_ClientStateChange(object sender, ClientArgs e)
        {
            UpdateClientState();
        }

        /// <summary>
        /// The title, the status line and the switches follow the active client.
        /// </summary>
        void UpdateClientState()
        {
            var client = MainVM.Current.ActiveClient;
            var opened = client != null && client.Model.State == NLServiceState.Opened;

            Title = MainVM.Current.NLAppVerName + (client != null ? " - " + client.HostName : "");
            TxtStatus.Text = AboutBox.GetStatusText(opened ? client : null);
            MenuDisconnect.IsEnabled = client != null;
            MenuStatsManager.IsEnabled = opened && client.Model.License.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics);

            ChkLimiterOn.IsEnabled = opened;
            ChkPrioritiesOn.IsEnabled = opened;
            // The blocker needs the Firewall feature; one already on can still be switched off.
            ChkBlockerOn.IsEnabled = opened && (client.Model.IsFwEnabled || client.Model.License.SupporetedFeatures.IsSupported(ProductFeatures.Firewall));

            ChkLimiterOn.IsChecked = opened && client.Model.IsLimiterEnabled;
            ChkBlockerOn.IsChecked = opened && client.Model.IsFwEnabled;
            ChkPrioritiesOn.IsChecked = opened && client.Model.IsPriorityEnabled;
            MenuPermissions.IsEnabled = opened;

            ShowSettingsV6Notif();
        }

        UpgradeNotifications.SettingsV6Notif _settingsV6Notif;

        /// <summary>
        /// The notice about the new settings version shows while the active client's service has
        /// it unconfirmed; its OK confirms it.
        /// </summary>
        void ShowSettingsV6Notif()
        {
            var client = MainVM.Current.ActiveClient;
            if (!IsLoaded || _settingsV6Notif != null || client == null || client.Model.State != NLServiceState.Opened || client.Model.IsSettingsVersionConfirmed)
                return;

            _settingsV6Notif = new UpgradeNotifications.SettingsV6Notif(client) { Owner = this };
            _settingsV6Notif.Closed += (s, e) => _settingsV6Notif = null;
            _settingsV6Notif.Show();
        }

        private void ChkLimiterOn_Click(object sender, RoutedEventArgs e)
        {
            SetServiceOption(client => client.Model.IsLimiterEnabled = ChkLimiterOn.IsChecked == true);
        }

        private void ChkBlockerOn_Click(object sender, RoutedEventArgs e)
        {
            SetServiceOption(client => client.Model.IsFwEnabled = ChkBlockerOn.IsChecked == true);
        }

        private void ChkPrioritiesOn_Click(object sender, RoutedEventArgs e)
        {
            SetServiceOption(client => client.Model.IsPriorityEnabled = ChkPrioritiesOn.IsChecked == true);
        }

        void SetServiceOption(Action<NLClientVM> set)
        {
            var client = MainVM.Current.ActiveClient;
            try
            {
                if (client != null)
                    set(client);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
            UpdateClientState();
        }

        private void Notifications_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateNotifications();
        }

        void UpdateNotifications()
        {
            BtnNotifications.Visibility = MainVM.Current.Notifications.Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnNotifications_Click(object sender, RoutedEventArgs e)
        {
            new Notifications.NotificationsView { Owner = this }.ShowDialog();
        }

        #endregion

        #region Menu

        private void MenuConnectLocally_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainVM.Current.ConnectLocally(1, true);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, LangExtension.GetString("AboutBoxFailedToConnectMessage"), ex);
            }
        }

        private void MenuConnectRemotely_Click(object sender, RoutedEventArgs e)
        {
            new RemoteConnect.RemoteConnectWindow { Owner = this }.ShowDialog();
        }

        private void MenuDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainVM.Current.ActiveClient?.Model.Close();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        private void MenuOptions_Click(object sender, RoutedEventArgs e)
        {
            OpenOptions(null);
        }

        private void MenuLanguage_Click(object sender, RoutedEventArgs e)
        {
            OpenOptions("ClientLangs");
        }

        private void MenuSkin_Click(object sender, RoutedEventArgs e)
        {
            OpenOptions("ClientTheme");
        }

        void OpenOptions(string pageId)
        {
            var win = new Options.OptionsWindow { Owner = this };
            if (pageId != null)
                win.ViewModel.Select(pageId);
            win.ShowDialog();
        }

        private void MenuStatsManager_Click(object sender, RoutedEventArgs e)
        {
            new StatsManager.StatsMngWindow { Owner = this }.ShowDialog();
        }

        private void MenuPermissions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Users.PermissionsWindow(MainVM.Current.ActiveClient) { Owner = this }.ShowDialog();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void MenuCheckForNewVersion_Click(object sender, RoutedEventArgs e)
        {
            new VersionChecker.VersionCheckerWindow { Owner = this }.Show();
        }

        /// <summary>
        /// The automatic check at start: it runs once off the UI thread and opens the version
        /// checker only when it found something new the user has not ignored.
        /// </summary>
        void CheckForNewVersion()
        {
            Task.Run(() => Core.VersionChecker.VersionCheckerLoader.Load(false)).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    Logger.Error(t.Exception, "The automatic version check failed");
                else if (t.Result.HasNewVersion)
                    new VersionChecker.VersionCheckerWindow(t.Result).Show();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Opens the folder of the log files the logging configuration writes.
        /// </summary>
        private void MenuDiagLogFiles_Click(object sender, RoutedEventArgs e)
        {
            var folder = LogManager.Configuration?.AllTargets
                .OfType<NLog.Targets.FileTarget>()
                .Select(x => Path.GetDirectoryName(Path.GetFullPath(x.FileName.Render(new LogEventInfo { TimeStamp = DateTime.Now }))))
                .FirstOrDefault(Directory.Exists);

            if (folder == null || !ProcessHelper.TryRunLink(folder))
                UIHelper.ShowInfo(this, LangExtension.GetString("MenuItemDiagLogFiles") + ": -");
        }

        /// <summary>
        /// Starts again with /resetsettings, which deletes the client settings; this instance
        /// does not save them on the way out.
        /// </summary>
        private void MenuDiagResetCliSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!UIHelper.ShowConfirmation(this, LangExtension.GetString("MainWndWindowResetConfirmation")))
                return;

            try
            {
                _saveSettingsOnClose = false;
                _exiting = true;
                NLSettings.Default.CancelDelayedSave();
                ProcessHelper.Restart(false, "/resetsettings");
            }
            catch (Exception ex)
            {
                _saveSettingsOnClose = true;
                _exiting = false;
                UIHelper.ShowError(this, ex);
            }
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutBox { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Window ▸ Dock lists every offered panel, checked when the main layout holds it; below
        /// it Window lists an Open "…" item (a new window each) for each panel that asks to be
        /// shown there (ShowInWindowMenu).
        /// </summary>
        private void MenuWindow_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != MenuWindow)
                return;

            var plugins = MainVM.Current.PluginRegistrations.ToList();
            var docked = GetDockedIds(GetLayoutModel(this));

            MenuWindowDock.Items.Clear();
            while (MenuWindow.Items.Count > 1)
                MenuWindow.Items.RemoveAt(1);

            if (plugins.Any(p => p.ShowInWindowMenu))
                MenuWindow.Items.Add(new Separator());

            foreach (var plugin in plugins)
            {
                if (plugin.ShowInWindowMenu)
                {
                    var openItem = CreatePluginMenuItem(plugin, OpenPlugin_Click);
                    openItem.Header = string.Format(LangExtension.GetString("MenuItemWindowOpen"), plugin.ShortName);
                    MenuWindow.Items.Add(openItem);
                }

                var dockItem = CreatePluginMenuItem(plugin, DockPlugin_Click);
                dockItem.IsCheckable = true;
                dockItem.IsChecked = docked.Contains(plugin.Id);
                MenuWindowDock.Items.Add(dockItem);
            }
        }

        static MenuItem CreatePluginMenuItem(PluginRegistration plugin, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = plugin.ShortName, ToolTip = plugin.Name, Tag = plugin.Id };
            item.Click += click;
            return item;
        }

        private void OpenPlugin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = CreateWindow((string)((MenuItem)sender).Tag);
                win.Show();
                win.Activate();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void DockPlugin_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            try
            {
                SetDocked((string)item.Tag, item.IsChecked);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// A window holding one registered panel, not yet shown. Throws for an id that is not
        /// registered (or not allowed by the licence).
        /// </summary>
        public LayoutWindow CreateWindow(string id)
        {
            var content = Layout.ContentHandler.Create(id);
            if (content == null)
                throw new InvalidOperationException("No panel is registered as " + id);

            return new LayoutWindow(content);
        }

        /// <summary>
        /// True when the main window's layout holds the panel.
        /// </summary>
        internal bool IsDocked(string id)
        {
            return GetDockedIds(GetLayoutModel(this)).Contains(id);
        }

        /// <summary>
        /// The active layout profile's layout; a profile without one gets a copy of the default
        /// (the DefaultLayout resource reachable from the element).
        /// </summary>
        internal static LayoutModel GetLayoutModel(FrameworkElement resources)
        {
            var profile = MainWindowSettings.Default.ActiveLayoutProfile;
            return profile.Layout ?? (profile.Layout = (LayoutModel)resources.FindResource("DefaultLayout"));
        }

        static HashSet<string> GetDockedIds(LayoutModel model)
        {
            return new HashSet<string>(GetPanes(model.ContentModel).SelectMany(ModuleIds));
        }

        /// <summary>
        /// The panel ids of a pane (its Modules, comma separated).
        /// </summary>
        static IEnumerable<string> ModuleIds(LayoutPaneModel pane)
        {
            return (pane.Modules ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0);
        }

        static IEnumerable<LayoutPaneModel> GetPanes(LayoutContentModel model)
        {
            if (model is LayoutPaneModel pane)
                return new[] { pane };
            if (model is LayoutSplitModel split)
                return GetPanes(split.FirstModel).Concat(GetPanes(split.SecondModel));
            return Enumerable.Empty<LayoutPaneModel>();
        }

        /// <summary>
        /// Docking adds the panel to the first pane of the layout; undocking takes it out of the
        /// pane holding it. The changed layout is saved and the docked panels are rebuilt.
        /// </summary>
        void SetDocked(string id, bool docked)
        {
            var model = GetLayoutModel(this);
            var panes = GetPanes(model.ContentModel).ToList();
            if (!panes.Any())
                return;

            foreach (var pane in panes)
            {
                var ids = ModuleIds(pane).Where(x => x != id).ToList();
                if (docked && pane == panes[0])
                    ids.Add(id);
                pane.Modules = string.Join(",", ids);
            }

            NLSettings.Default.SaveDelayed();
            ShowLayout();
        }

        /// <summary>
        /// Rebuilds the docked panels from the active profile's layout; the old ones are stopped.
        /// </summary>
        void ShowLayout()
        {
            var old = LayoutHost.Content as DependencyObject;
            LayoutHost.Content = Layout.FromModel(GetLayoutModel(this).ContentModel);
            if (old != null)
                StopModules(old);
        }

        /// <summary>
        /// Panels taken out of the main window are told they stop, as the layout host would on
        /// close.
        /// </summary>
        static void StopModules(DependencyObject element)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().ToList())
            {
                if (child is IModule module)
                {
                    try { module.OnStopped(); } catch (Exception ex) { Logger.Warn(ex, "Stopping a panel failed"); }
                }
                else
                {
                    StopModules(child);
                }
            }
        }

        #endregion

        #region Tray icon

        /// <summary>
        /// Shows or removes the tray icon as MainWindowSettings.ShowTrayIcon says.
        /// </summary>
        public void InitTrayIcon()
        {
            if (MainWindowSettings.Default.ShowTrayIcon)
            {
                if (_trayIcon == null)
                {
                    _trayIcon = new System.Windows.Forms.NotifyIcon
                    {
                        Icon = System.Drawing.SystemIcons.Application,
                        Text = MainVM.Current.NLAppVerName,
                        ContextMenuStrip = CreateTrayMenu(),
                    };
                    _trayIcon.MouseClick += TrayIcon_MouseClick;
                }
                _trayIcon.Visible = true;
            }
            else if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;

                // Without an icon a hidden window could not be reached again.
                if (!IsVisible && !_exiting)
                    TrayShow();
            }
        }

        System.Windows.Forms.ContextMenuStrip CreateTrayMenu()
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add(TrayText("TrayMenuItemShow"), null, (s, e) => TrayShow());
            menu.Items.Add(TrayText("TrayMenuItemHide"), null, (s, e) => Hide());
            menu.Items.Add(TrayText("TrayMenuItemFwrs"), null, (s, e) => ShowFwrs());
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add(TrayText("TrayMenuItemExit"), null, (s, e) => Exit());
            return menu;
        }

        static string TrayText(string key)
        {
            // The texts carry WPF access keys ("_Show"); WinForms marks them with '&'.
            return LangExtension.GetString(key).Replace("_", "&");
        }

        private void TrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (IsVisible && WindowState != WindowState.Minimized)
                    Hide();
                else
                    TrayShow();
            }
        }

        void ShowFwrs()
        {
            FwrManager.UpdateFwrWindow(true);
        }

        /// <summary>
        /// Brings the window back from the tray or the task bar.
        /// </summary>
        public void TrayShow()
        {
            Modules.DefaultCommands.ShowWindow(this);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            if (WindowState == WindowState.Minimized && MainWindowSettings.Default.MinimizeToTray && _trayIcon != null)
                Hide();
        }

        #endregion

        #region Hot keys

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(_hwnd)?.AddHook(WndProc);
            if (_hotkeysEnabled)
                RegisterHotkeys();
        }

        /// <summary>
        /// Turns the global hot keys of the active client's rules on or off (off while a new key
        /// is being captured). Turning them on registers them again, so changed keys apply.
        /// </summary>
        public void EnableHotkeys(bool enable)
        {
            _hotkeysEnabled = enable;
            if (enable)
                RegisterHotkeys();
            else
                UnregisterHotkeys();
        }

        private void MainVM_RuleUpdated(object sender, RuleArgs e)
        {
            // A rule that comes or goes may bring or take a hot key.
            if (_hotkeysEnabled && (e.RuleOld == null || e.RuleNew == null))
                RegisterHotkeys();
        }

        void RegisterHotkeys()
        {
            UnregisterHotkeys();

            var client = MainVM.Current.ActiveClient;
            if (_hwnd == IntPtr.Zero || client == null || !OperatingSystem.IsWindows())
                return;

            foreach (var rule in client.Rules.Where(x => x.AssociatedHotKey != null).ToList())
            {
                var hotKey = rule.AssociatedHotKey;
                var id = _nextHotkeyId++;
                try
                {
                    if (RegisterHotKey(_hwnd, id, ToModifiers(hotKey.ModifierKeys), (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key)))
                        _hotkeyRules[id] = rule.Model.Id;
                    else
                        Logger.Warn("Hot key {0} of rule {1} could not be registered (error {2})", hotKey, rule.Model.Id, Marshal.GetLastWin32Error());
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Hot keys are not available");
                    return;
                }
            }
        }

        void UnregisterHotkeys()
        {
            foreach (var id in _hotkeyRules.Keys.ToList())
            {
                try { UnregisterHotKey(_hwnd, id); } catch (Exception ex) { Logger.Warn(ex, "Unregistering a hot key failed"); }
            }
            _hotkeyRules.Clear();
        }

        static uint ToModifiers(ModifierKeys keys)
        {
            uint mods = 0;
            if (keys.HasFlag(ModifierKeys.Alt))
                mods |= MOD_ALT;
            if (keys.HasFlag(ModifierKeys.Control))
                mods |= MOD_CONTROL;
            if (keys.HasFlag(ModifierKeys.Shift))
                mods |= MOD_SHIFT;
            if (keys.HasFlag(ModifierKeys.Windows))
                mods |= MOD_WIN;
            return mods;
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            string ruleId;
            if (msg == WM_HOTKEY && _hotkeyRules.TryGetValue(wParam.ToInt32(), out ruleId))
            {
                handled = true;
                ToggleRule(ruleId);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A rule's hot key switches the rule on or off in the service.
        /// </summary>
        void ToggleRule(string ruleId)
        {
            var client = MainVM.Current.ActiveClient;
            var rule = client?.Rules.FirstOrDefault(x => x.Model.Id == ruleId);
            if (rule == null)
                return;

            try
            {
                rule.IsEnabled = !rule.IsEnabled;
                client.Model.UpdateRule(rule.Model);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Toggling rule {0} failed", ruleId);
                rule.IsEnabled = !rule.IsEnabled;
            }
        }

        #endregion

        #region Settings, exceptions, exit

        void RestorePlacement()
        {
            var settings = MainWindowSettings.Default;
            if (settings.Width > 0 && settings.Height > 0)
            {
                Left = settings.Left;
                Top = settings.Top;
                Width = settings.Width;
                Height = settings.Height;
                WindowStartupLocation = WindowStartupLocation.Manual;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (settings.State == WindowState.Maximized)
                WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Writes the window's state, position and size into MainWindowSettings (the size also
        /// into the active layout profile).
        /// </summary>
        public void UpdateSettings()
        {
            var settings = MainWindowSettings.Default;
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;

            settings.State = WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            if (!bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0)
            {
                settings.Left = bounds.Left;
                settings.Top = bounds.Top;
                settings.Width = bounds.Width;
                settings.Height = bounds.Height;
                settings.ActiveLayoutProfile.Width = bounds.Width;
                settings.ActiveLayoutProfile.Height = bounds.Height;
            }
        }

        private void NLSettings_PriorSaved(object sender, EventArgs e)
        {
            // Options ▸ Save saves the settings after the service options, so the switches follow.
            if (IsLoaded)
            {
                UpdateSettings();
                UpdateClientState();
            }
        }

        /// <summary>
        /// Starts the program again (e.g. for a new language). The settings are saved first, so
        /// the new instance reads them.
        /// </summary>
        public void Restart()
        {
            try
            {
                _exiting = true;
                NLSettings.Default.Save();
                _saveSettingsOnClose = false;
                ProcessHelper.Restart(false, LangExtension.DebugMode ? "/langdbg" : null);
            }
            catch (Exception ex)
            {
                _exiting = false;
                _saveSettingsOnClose = true;
                UIHelper.ShowError(this, ex);
            }
        }

        public void OpenExceptionWindow(Exception ex)
        {
            var win = new ExceptionWindow.ExceptionWindow();
            win.ViewModel.Message = ex?.ToString();
            if (IsVisible)
                win.Owner = this;
            win.ShowDialog();
        }

        void Exit()
        {
            _exiting = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing to the tray hides the window; the program goes on.
            if (!_exiting && MainWindowSettings.Default.CloseToTray && _trayIcon != null)
            {
                e.Cancel = true;
                Hide();
                return;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            UnregisterHotkeys();
            MainVM.Current.ActiveClientChanged -= MainVM_ActiveClientChanged;
            MainVM.Current.ClientStateChange -= MainVM_ClientStateChange;
            MainVM.Current.RuleUpdated -= MainVM_RuleUpdated;
            MainVM.Current.Notifications.CollectionChanged -= Notifications_CollectionChanged;
            NLSettings.Default.PriorSaved -= NLSettings_PriorSaved;

            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;
            }

            if (_saveSettingsOnClose)
            {
                try
                {
                    UpdateSettings();
                    NLSettings.Default.Save();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Saving the settings failed");
                }
            }

            foreach (var client in MainVM.Current.Clients.ToList())
            {
                try { client.Model.Close(); } catch { }
            }

            Application.Current?.Shutdown();
        }

        #endregion
    }
}
