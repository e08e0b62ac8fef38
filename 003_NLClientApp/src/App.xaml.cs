/*
 * Boots the WPF client by applying the saved theme accents and font scale, then filling the shared
 * main view model with the dockable plugin views, options pages and context-menu commands the UI
 * can offer. OnStartup drives the order: it captures the UI synchronization context, applies theme
 * settings, lets the base class run, and only then calls the three registration methods, all of
 * which write into MainVM.Current. Each registration holds factories or handlers rather than built
 * objects, so views, pages and actions are created or run later when the host asks for them.
 * Several registrations also carry a license predicate that tests one ProductFeatures flag. The
 * app shows unhandled dispatcher exceptions in a message box while the main window is still
 * uninitialized, and saves NLSettings when the Windows session ends.
 */
using Locktime.Wpf.Theming;
using NetLimiter.Service;
using NLClientApp.Activity;
using NLClientApp.Applications;
using NLClientApp.Core;
using NLClientApp.Core.Commands;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using NLClientApp.Core.TreeListView;
using NLClientApp.Core.ViewModels;
using NLClientApp.CnnHistory;
using NLClientApp.CnnLog;
using NLClientApp.Filters;
using NLClientApp.Info;
using NLClientApp.MainWindow;
using NLClientApp.Modules;
using NLClientApp.Modules.Blocker;
using NLClientApp.Modules.CnnInfo;
using NLClientApp.Modules.Quotas;
using NLClientApp.Networks;
using NLClientApp.Priorities;
using NLClientApp.Rules;
using NLClientApp.Stats;
using NLClientApp.Chart;
using NLClientApp.TrafficChart2;
using NLog;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace NLClientApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared NLog logger for the whole app; GetCurrentClassLogger names it after this class,
        /// so its output is tagged with the App type.
        /// </summary>
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();


        #region Commands
        /// <summary>
        /// Static so XAML can bind to it without an App instance; it is assigned once in the static
        /// constructor, and the private setter keeps other code from replacing it.
        /// </summary>
        public static ICommand ChangeSkinCommand { get; private set; }
        public static ICommand ChangeLangCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// UI-thread synchronization context, captured in OnStartup; code running on other threads
        /// can post work back to the UI through it. It stays null until OnStartup has run.
        /// </summary>
        public SynchronizationContext SynCtx { get; protected set; }


        /// <summary>
        /// Runs once, before any static member of App is first used, so ChangeSkinCommand is
        /// already set by the time XAML or startup code reads it.
        /// </summary>
        static App()
        {
            ChangeSkinCommand = new Locktime.Wpf.RelayCommand(OnChangeSkinCommand);
        }

        /// <summary>
        /// The handler is attached in the constructor, before any dispatcher work starts, so
        /// exceptions raised during startup reach it too.
        /// </summary>
        public App()
        {
            Logger.Debug("Application class created");
            // Only exceptions raised on the UI dispatcher thread arrive here; exceptions on worker
            // threads go through other channels.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Handled is never set, so WPF's default processing of the unhandled exception goes on
        /// after this handler returns.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The message box is shown only while a main window exists but has not finished
            // initializing. Once it is initialized, or if no main window has been assigned yet,
            // nothing is shown here.
            if (MainWindow != null && !MainWindow.IsInitialized)
            {
                MessageBox.Show(e.Exception.ToString());
            }
        }


        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Debug("OnExit");

            base.OnExit(e);
        }

        private static void OnChangeSkinCommand(object obj)
        {
        }

        /// <summary>
        /// Order matters: theme values are applied before base.OnStartup, so any window created
        /// from the Startup event or later is built with the saved accents and font scale already
        /// in place. The plugin, options-page and command registries are filled after
        /// base.OnStartup returns.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Trace(">>");
            // OnStartup runs on the UI thread, and WPF has installed its dispatcher
            // synchronization context by then, so this captures the UI context for later
            // cross-thread posting.
            SynCtx = SynchronizationContext.Current;

            // The accents are applied only as a complete set of three; if any of them is null, the
            // theme manager keeps its current accents and none of the three saved values is used.
            if (MainWindowSettings.Default.Accent1 != null && MainWindowSettings.Default.Accent2 != null && MainWindowSettings.Default.Accent3 != null)
            {
                ThemeManager.Instance.SetAccent(MainWindowSettings.Default.Accent1, MainWindowSettings.Default.Accent2, MainWindowSettings.Default.Accent3);
            }
            // Font scaling is applied unconditionally, whatever value the settings hold, including
            // the default when none was saved.
            ThemeManager.Instance.SetFontScalingFactor(MainWindowSettings.Default.FontScalingFactor);


            // The base call raises the Startup event, so Startup handlers run before the
            // registrations below and cannot see plugins, options pages or context commands yet.
            base.OnStartup(e);

            // All three registration steps write into MainVM.Current, so the main view model must
            // already exist here. The order of the calls has no dependency among them in this
            // code.
            RegisterPlugins();
            RegisterOptionsPages();
            RegisterContextCommands();

            // Sets the library-wide default for custom title bars from the saved setting; windows
            // created after this call pick up that default.
            Locktime.Wpf.Controls.WindowEx.SetCustomTitleBarEnabledDefaultValue(MainWindowSettings.Default.CustomTitleBarEnabled);
            // Routes the Locktime library's string lookups to this app's own LangExtension, so
            // library controls use the same localized resources as the app. The lambda forwards
            // each id at call time rather than copying strings.
            Locktime.Wpf.MarkupExtensions.LangExtension.GetString = id => NLClientApp.Core.MarkupExtensions.LangExtension.GetString(id);

            Logger.Trace("<<");
        }

        /// <summary>
        /// Saving is wrapped so that a failing save cannot stop base.OnSessionEnding from running;
        /// any exception is discarded and the session end continues.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            try
            {
                NLSettings.Default.Save();
            }
            catch { }

            base.OnSessionEnding(e);
        }

        /// <summary>
        /// Registers the dockable plugin views. The unqualified LangExtension here resolves to
        /// NLClientApp.Core.MarkupExtensions, and each name is looked up once, at registration
        /// time. Creator is a factory, so each call builds a fresh control only when the host asks
        /// for one.
        /// </summary>
        void RegisterPlugins()
        {
            // DefaultWidth and DefaultHeight are plain size values paired with each plugin;
            // entries without CheckLicense leave that property at its default.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new InfoCtrl(),
                Id = "Info",
                Name = LangExtension.GetString("PluginsInfoLong"),
                ShortName = LangExtension.GetString("PluginsInfoShort"),
                DefaultWidth = 400,
                DefaultHeight = 550,
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new ActivityCtrl(),
                Id = "Activity",
                Name = LangExtension.GetString("PluginsActivityLong"),
                ShortName = LangExtension.GetString("PluginsActivityLong"),
                DefaultWidth = 800,
                DefaultHeight = 550,
            });

            // CheckLicense receives a license object and returns whether its SupporetedFeatures
            // include the named feature; here the Filters list is tied to ProductFeatures.Filters.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new FiltersCtrl(),
                Id = "Filters",
                Name = LangExtension.GetString("PluginsFilterListLong"),
                ShortName = LangExtension.GetString("PluginsFilterListShort"),
                DefaultWidth = 500,
                DefaultHeight = 550,
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters),
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new RuleListCtrl(),
                Id = "Rules",
                Name = LangExtension.GetString("PluginsRuleListLong"),
                ShortName = LangExtension.GetString("PluginsRuleListShort"),
                DefaultWidth = 550,
                DefaultHeight = 550,
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new NetworksCtrl(),
                Id = "Networks",
                Name = LangExtension.GetString("PluginsNetworkListLong"),
                ShortName = LangExtension.GetString("PluginsNetworkListShort"),
                DefaultWidth = 550,
                DefaultHeight = 550,
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new ApplicationsCtrl(),
                Id = "Applications",
                Name = LangExtension.GetString("PluginsApplicationListLong"),
                ShortName = LangExtension.GetString("PluginsApplicationListShort"),
                DefaultWidth = 600,
                DefaultHeight = 550,
            });

            // The Blocker view is tied to the Firewall feature, the same flag used by the
            // connection log further down.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new BlockerCtrl(),
                Id = "Blocker",
                Name = LangExtension.GetString("PluginsBlockerLong"),
                ShortName = LangExtension.GetString("PluginsBlockerLong"),
                DefaultWidth = 600,
                DefaultHeight = 550,
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Firewall),
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new PriCtrl(),
                Id = "Priorities",
                Name = LangExtension.GetString("PluginsPrioritiesLong"),
                ShortName = LangExtension.GetString("PluginsPrioritiesLong"),
                DefaultWidth = 600,
                DefaultHeight = 550,
            });

            // The connection history and the Stats2 view below are both tied to TrafficStatistics.
            // The type is fully qualified because the CnnHistory namespace is also imported under
            // that name.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new NLClientApp.CnnHistory.CnnHistory(),
                Id = "CnnHist",
                Name = LangExtension.GetString("PluginsCnnHistLong"),
                ShortName = LangExtension.GetString("PluginsCnnHistLong"),
                DefaultWidth = 950,
                DefaultHeight = 600,
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics)
            });

            // CnnInfo is the only registration here that sets ShowInWindowMenu; the others leave
            // it at its default.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new CnnInfoControl(),
                Id = "CnnInfo",
                Name = LangExtension.GetString("PluginsCnnInfoLong"),
                ShortName = LangExtension.GetString("PluginsCnnInfoShort"),
                DefaultWidth = 650,
                DefaultHeight = 675,
                ShowInWindowMenu = true
            });

            // Fully qualified for the same reason as CnnHistory, since the CnnLog namespace shares
            // the class name.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new NLClientApp.CnnLog.CnnLog(),
                Id = "CnnLog",
                Name = LangExtension.GetString("PluginsCnnLogLong"),
                ShortName = LangExtension.GetString("PluginsCnnLogShort"),
                DefaultWidth = 950,
                DefaultHeight = 600,
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Firewall)
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new Stats2Control(),
                Id = "Stats2",
                Name = LangExtension.GetString("PluginsStatsListLong"),
                ShortName = LangExtension.GetString("PluginsStatsListShort"),
                DefaultWidth = 950,
                DefaultHeight = 600,
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics)
            });

            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new ChartControl(),
                Id = "Chart2",
                Name = LangExtension.GetString("PluginsChartLong"),
                ShortName = LangExtension.GetString("PluginsChartShort"),
                DefaultWidth = 600,
                DefaultHeight = 200,
            });

            // The Quotas view sets no CheckLicense, unlike the quota context commands registered
            // later, which test ProductFeatures.Quotas.
            MainVM.Current.RegisterPlugin(new PluginRegistration
            {
                Creator = () => new QuotasCtrl(),
                Id = "Quotas",
                Name = LangExtension.GetString("PluginsQuotasLong"),
                ShortName = LangExtension.GetString("PluginsQuotasShort"),
                DefaultWidth = 600,
                DefaultHeight = 200,
            });
        }

        /// <summary>
        /// Registers the options pages as a two-level tree: ParentId groups pages under "Service"
        /// or "Client". Two pages share the "OptionsPageGeneral" display name and are told apart by
        /// Id and parent.
        /// </summary>
        void RegisterOptionsPages()
        {
            // MainVM.Current.ActiveClient is read inside the CreatePage lambda, so each page gets
            // whichever client is active when the page is created, not the one that was active at
            // startup.
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ServiceGeneral",
                Name = LangExtension.GetString("OptionsPageGeneral"),
                ParentId = "Service",
                CreatePage = () => new OptionsServiceGeneral(MainVM.Current.ActiveClient),
            });
            // Gated on Firewall, matching the Blocker plugin.
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ServiceBlocker",
                Name = LangExtension.GetString("OptionsPageBlocker"),
                ParentId = "Service",
                CreatePage = () => new OptionsServiceFw(MainVM.Current.ActiveClient),
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Firewall),
            });
            // Gated on TrafficStatistics, matching the statistics and history plugins.
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ServiceStats",
                Name = LangExtension.GetString("OptionsPageStats"),
                ParentId = "Service",
                CreatePage = () => new OptionsServiceStats(MainVM.Current.ActiveClient),
                CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics),
            });
            // Client pages take no client argument, because they are built from the page's own
            // constructor alone.
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientGeneral",
                Name = LangExtension.GetString("OptionsPageGeneral"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientGeneral(),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientLangs",
                Name = LangExtension.GetString("OptionsPageLanguages"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientLangs(),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientTheme",
                Name = LangExtension.GetString("OptionsPageTheme"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientTheme(),
            });
            // This page's constructor is passed null explicitly.
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientActivity",
                Name = LangExtension.GetString("OptionsPageActivity"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientActivity(null),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientTrayIcon",
                Name = LangExtension.GetString("OptionsPageTrayIcon"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientTray(),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientVersionChecker",
                Name = LangExtension.GetString("OptionsPageVersionChecker"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientVersionChecker(),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientCnnHistory",
                Name = LangExtension.GetString("OptionsPageCnnHistory"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientCnnHistory(),
            });
            MainVM.Current.RegisterOptionsPage(new OptionsPageRegistration
            {
                Id = "ClientChart",
                Name = LangExtension.GetString("OptionsPageChart"),
                ParentId = "Client",
                CreatePage = () => new OptionsClientChart(),
            });
        }

        /// <summary>
        /// Registers context-menu commands. From the arguments, each one takes an id, a menu group,
        /// a display name and a description (or lambdas that produce them), an action receiving the
        /// sender and the target, an optional availability predicate, and an optional license
        /// predicate passed as the named checkLicense argument. The generic type argument selects
        /// which kind of target object each command applies to.
        /// </summary>
        void RegisterContextCommands()
        {
            #region Singles -----------------------------------------------------------------------

            // Expand is offered only for a collapsed node, and Collapse below only for an expanded
            // one, so exactly one of the two applies to any node.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<TreeListViewNode>(
                    "ExpandNode",
                    ContextCommandGroup.GroupTreeView,
                    LangExtension.GetString("CtxMenuExpand"),
                    LangExtension.GetString("CtxMenuExpand"),
                    (sender, obj) => { obj.IsExpanded = true; },
                    obj => !obj.IsExpanded)
                    );
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<TreeListViewNode>(
                    "CollapseNode",
                    ContextCommandGroup.GroupTreeView,
                    LangExtension.GetString("CtxMenuCollapse"),
                    LangExtension.GetString("CtxMenuCollapse"),
                    (sender, obj) => { obj.IsExpanded = false; },
                    (obj) => obj.IsExpanded)
                    );
            // No availability predicate is given, so CollapseAll is offered for any tree node,
            // even one that is already collapsed.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<TreeListViewNode>(
                    "CollapseAllNodes",
                    ContextCommandGroup.GroupTreeView,
                    LangExtension.GetString("CtxMenuCollapseChildren"),
                    LangExtension.GetString("CtxMenuCollapseChildren"),
                    (sender, obj) => { obj.CollapseAll(); })
                    );

            // A multi-target command takes per-item name and description lambdas plus
            // parameterless plural ones. A single connection node gets the singular text; any
            // other node gets the plural text, even when it is selected alone.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<NLNodeVM>(
                    "KillCnns",
                    ContextCommandGroup.GroupDelete,
                    obj => obj is NLCnnNodeVM ? LangExtension.GetString("CtxMenuKillConnection") : LangExtension.GetString("CtxMenuKillConnections"),
                    obj => obj is NLCnnNodeVM ? LangExtension.GetString("CtxMenuKillConnection") : LangExtension.GetString("CtxMenuKillConnections"),
                    () => LangExtension.GetString("CtxMenuKillConnections"),
                    () => LangExtension.GetString("CtxMenuKillConnections"),
                    (sender, obj) => DefaultCommands.KillCnns(sender, obj)
                    ));


            // Typed on object, so it applies to any target type; the handler receives the target
            // as is.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<object>(
                    "ShowInfo",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowInfo"),
                    LangExtension.GetString("CtxMenuShowInfoDesc"),
                    (sender, obj) => DefaultCommands.ShowInfoView(obj)
                    ));

            // The first of several quota commands gated on ProductFeatures.Quotas.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<QuotaRuleVM>(
                    "ShowQuotaStatus",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowQuotaStatus"),
                    LangExtension.GetString("CtxMenuShowQuotaStatus"),
                    (sender, obj) => DefaultCommands.ShowQuotaStatus(obj),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Quotas)
                    ));
            // Opens the info view for the rule's Filter rather than for the rule itself, so the
            // license check is on Filters.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<RuleVM>(
                    "ShowFilterInfo",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowFilterInfo"),
                    LangExtension.GetString("CtxMenuShowFilterInfoDesc"),
                    (sender, obj) => DefaultCommands.ShowInfoView(obj.Filter),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters)
                    ));
            // Typed on the INodeWithFilter interface, so any node type that implements it
            // qualifies, whatever its concrete class.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<INodeWithFilter>(
                    "ShowTrafficStats",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowTrafficStats"),
                    LangExtension.GetString("CtxMenuShowTrafficStatsDesc"),
                    (sender, obj) => DefaultCommands.ShowStats(obj),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics)
                    ));
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<INodeWithFilter>(
                    "ShowCnnHist",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowCnnHist"),
                    LangExtension.GetString("CtxMenuShowCnnHistDesc"),
                    (sender, obj) => DefaultCommands.ShowCnnHist(obj),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.TrafficStatistics)
                    ));
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<NLCnnNodeVM>(
                    "ShowCnnInfo",
                    ContextCommandGroup.GroupShow,
                    LangExtension.GetString("CtxMenuShowCnnInfo"),
                    LangExtension.GetString("CtxMenuShowCnnInfoDesc"),
                    (sender, obj) => DefaultCommands.ShowCnnInfo(obj)
                    ));
            // No availability or license predicate is given, so adding a rule is offered for every
            // INodeWithFilter target.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<INodeWithFilter>(
                    "AddRule",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuAddRule"),
                    LangExtension.GetString("CtxMenuAddRuleDesc"),
                    (sender, obj) => DefaultCommands.AddRule(sender, obj)
                    ));

            // Groups four filter-creating commands under one submenu whose license check covers
            // all of them. Each child's predicate passes when at least one selected item
            // qualifies. The id variants require a non-null, non-empty AppId; the path variants
            // require a non-empty AppPath. The address variants require a connection that is not
            // of the Packet type and has a RemoteAddress. The boolean passed to each handler is
            // false for the id variant and true for the path variant.
            MainVM.Current.RegisterContextCommand(new SubmenuContextCommand(
                    "CreateFilter",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuCreateFilter"),
                    LangExtension.GetString("CtxMenuCreateFilter"),
                    new ContextCommand[] {
                        new SelectionContextCommand<INodeWithApp>(
                            "CreateAppIdFilter",
                            ContextCommandGroup.GroupModify,
                            LangExtension.GetString("CtxMenuCreateAppIdFilter"),
                            LangExtension.GetString("CtxMenuCreateAppIdFilter"),
                            (sender, list) => DefaultCommands.CreateAppFilter(sender, list, false),
                            list => list.Any(x => x.AppId != null && !x.AppId.IsEmpty)),
                        new SelectionContextCommand<INodeWithApp>(
                            "CreateAppPathFilter",
                            ContextCommandGroup.GroupModify,
                            LangExtension.GetString("CtxMenuCreateAppPathFilter"),
                            LangExtension.GetString("CtxMenuCreateAppPathFilter"),
                            (sender, list) => DefaultCommands.CreateAppFilter(sender, list, true),
                            list => list.Any(x => !string.IsNullOrEmpty(x.AppPath))),

                        new SelectionContextCommand<NLCnnNodeVM>(
                            "CreateAppIdAddressFilter",
                            ContextCommandGroup.GroupModify,
                            LangExtension.GetString("CtxMenuCreateAppIdAddressFilter"),
                            LangExtension.GetString("CtxMenuCreateAppIdAddressFilter"),
                            (sender, list) => DefaultCommands.CreateAppAddressFilter(sender, list, false),
                            list => list.Any(x => x.CnnType != ConnectionType.Packet && x.RemoteAddress != null)),
                        new SelectionContextCommand<NLCnnNodeVM>(
                            "CreateAppPathAddressFilter",
                            ContextCommandGroup.GroupModify,
                            LangExtension.GetString("CtxMenuCreateAppPathAddressFilter"),
                            LangExtension.GetString("CtxMenuCreateAppPathAddressFilter"),
                            (sender, list) => DefaultCommands.CreateAppAddressFilter(sender, list, true),
                            list => list.Any(x => x.CnnType != ConnectionType.Packet && x.RemoteAddress != null))

                    },
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters)
                    ));

            // Edit is shared with EditFilter below; the target type decides which overload or
            // branch handles it.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<RuleVM>(
                    "EditRule",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuEditRule"),
                    LangExtension.GetString("CtxMenuEditRuleDesc"),
                    (sender, obj) => DefaultCommands.Edit(sender, obj)
                    ));
            // Enable and Disable call the same handler and differ only in the flag. Enable is
            // offered when any selected rule is disabled, Disable when any is enabled. For
            // example, with two enabled rules and one disabled rule selected, both items appear.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<RuleVM>(
                    "EnableRules",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuEnableRule"),
                    obj => LangExtension.GetString("CtxMenuEnableRule"),
                    () => LangExtension.GetString("CtxMenuEnableRules"),
                    () => LangExtension.GetString("CtxMenuEnableRules"),
                    (sender, list) => DefaultCommands.EnableRules(sender, list, true),
                    list => list.Any(x => !x.IsEnabled)));
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<RuleVM>(
                    "DisableRules",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuDisableRule"),
                    obj => LangExtension.GetString("CtxMenuDisableRule"),
                    () => LangExtension.GetString("CtxMenuDisableRules"),
                    () => LangExtension.GetString("CtxMenuDisableRules"),
                    (sender, list) => DefaultCommands.EnableRules(sender, list, false),
                    list => list.Any(x => x.IsEnabled)));
            // Reset and Init are offered when at least one selected quota rule is enabled; both
            // pass false as the third handler argument.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<QuotaRuleVM>(
                    "ResetQuotas",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuResetQuotaRule"),
                    obj => LangExtension.GetString("CtxMenuResetQuotaRule"),
                    () => LangExtension.GetString("CtxMenuResetQuotaRules"),
                    () => LangExtension.GetString("CtxMenuResetQuotaRules"),
                    (sender, list) => DefaultCommands.ResetQuotas(sender, list, false),
                    list => list.Any(x => x.IsEnabled),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Quotas))
                    );
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<QuotaRuleVM>(
                    "InitQuotas",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuInitQuotaFromStats"),
                    obj => LangExtension.GetString("CtxMenuInitQuotaFromStats"),
                    () => LangExtension.GetString("CtxMenuInitQuotasFromStats"),
                    () => LangExtension.GetString("CtxMenuInitQuotasFromStats"),
                    (sender, list) => DefaultCommands.InitQuotas(sender, list, false),
                    list => list.Any(x => x.IsEnabled),
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Quotas))
                    );

            // This variant targets a node that owns filters. It flattens every rule of every
            // filter on the node, and offers the command only if that flattened list has at least
            // one rule. A node whose filters hold no rules does not get the item.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<INodeWithFilter>(
                    "DeleteRules",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuDeleteRules"),
                    LangExtension.GetString("CtxMenuDeleteRulesDesc"),
                    (sender, obj) => DefaultCommands.DeleteAllRules(sender, obj),
                    obj => obj.NodeFilters.SelectMany(x => x.Rules).Any()
                    ));
            // The "DeleteRules" id is used again here with a different target type, RuleVM, acting
            // on the selected rules themselves rather than on a node's filters.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<RuleVM>(
                    "DeleteRules",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuDeleteRule"),
                    obj => LangExtension.GetString("CtxMenuDeleteRule"),
                    () => LangExtension.GetString("CtxMenuDeleteRules"),
                    () => LangExtension.GetString("CtxMenuDeleteRules"),
                    (sender, list) => DefaultCommands.Delete(sender, list)
                    ));
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<RuleVM>(
                    "EditRuleHotKeys",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuEditRuleHotKey"),
                    LangExtension.GetString("CtxMenuEditRuleHotKey"),
                    (sender, obj) => DefaultCommands.EditHotKey(sender, obj)
                    ));


            // Predefined filters cannot be edited; the item is hidden for them.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<FilterVM>(
                    "EditFilter",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuEditFilter"),
                    LangExtension.GetString("CtxMenuEditFilterDesc"),
                    (sender, obj) => DefaultCommands.Edit(sender, obj),
                    obj => !obj.IsPredefined,
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters)
                    ));
            // The check tests IsPredefined on the first selected filter only; an empty selection
            // hides the item.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<FilterVM>(
                    "DeleteFilters",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuDeleteFilter"),
                    obj => LangExtension.GetString("CtxMenuDeleteFilter"),
                    () => LangExtension.GetString("CtxMenuDeleteFilters"),
                    () => LangExtension.GetString("CtxMenuDeleteFilters"),
                    (sender, list) => DefaultCommands.Delete(sender, list),
                    list => list.Any() && !list.First().IsPredefined,
                    checkLicense: lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters)
                    ));
            // No predicate is given, so the delete is offered for any selection of applications.
            MainVM.Current.RegisterContextCommand(new MultiContextCommand<AppVM>(
                    "DeleteApps",
                    ContextCommandGroup.GroupModify,
                    obj => LangExtension.GetString("CtxMenuDeleteApp"),
                    obj => LangExtension.GetString("CtxMenuDeleteApp"),
                    () => LangExtension.GetString("CtxMenuDeleteApps"),
                    () => LangExtension.GetString("CtxMenuDeleteApps"),
                    (sender, list) => DefaultCommands.Delete(sender, list)
                    ));
            // The predicate always returns true, so the item is offered for every AppVM.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<AppVM>(
                    "OpenAppFolder",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuOpenFolder"),
                    LangExtension.GetString("CtxMenuOpenFolderDesc"),
                    (sender, obj) => DefaultCommands.OpenFolder(sender, obj),
                    obj => true)
                    );
            // Reuses the "OpenAppFolder" id for tree nodes of type NLAppNodeVM. It forwards the
            // node's App to the same OpenFolder handler used above, so both entry points open the
            // folder of an app view model.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<NLAppNodeVM>(
                    "OpenAppFolder",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuOpenFolder"),
                    LangExtension.GetString("CtxMenuOpenFolderDesc"),
                    (sender, obj) => DefaultCommands.OpenFolder(sender, obj.App),
                    obj => true)
                    );
            // The same handler is given a package filter instead of an app, under its own id.
            MainVM.Current.RegisterContextCommand(new SingleContextCommand<StorePackageFilterVM>(
                    "OpenPkgFolder",
                    ContextCommandGroup.GroupModify,
                    LangExtension.GetString("CtxMenuOpenFolder"),
                    LangExtension.GetString("CtxMenuOpenFolderDesc"),
                    (sender, obj) => DefaultCommands.OpenFolder(sender, obj),
                    obj => true)
                    );
            #endregion Singles
        }
    }
}
