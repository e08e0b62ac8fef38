/*
 * Starts the desktop client. The static constructor routes library logging through NLog and logs
 * the OS, assembly version and admin status. Main then walks the process command line: some
 * switches perform a one-off action and return an exit code at once, while others only set flags
 * for the launch. Unless multirun is requested, a LifecycleMonitor finds any running instance,
 * signals it and exits, or else listens for those signals and runs their handlers on the UI
 * synchronization context. The UI culture is applied before App.Main runs the UI.
 */
using CoreLib.Wpf;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLog;
using System;
using System.IO;
using System.Runtime.ExceptionServices;

namespace NLClientApp
{
    internal static class EntryPoint
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this logger is
        /// ready for the startup log lines below.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays null when /multirun is given or the instance check throws, which is why disposal
        /// below uses a null-conditional call.
        /// </summary>
        public static LifecycleMonitor LifecycleMon { get; private set; }

        static EntryPoint()
        {
            // Startup logging is best-effort. Swallowing every failure keeps the type initializer
            // from throwing TypeInitializationException, which would stop Main from ever running.
            try
            {
                NetLimiter.Logging.LoggerFactory = new NetLimiter.NLogFactory();

                Logger.Info("System: version={0}, x64={1}", System.Environment.OSVersion.VersionString, System.Environment.Is64BitOperatingSystem);
                Logger.Info("NetLimiter version: {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                Logger.Info("Is admin: " + CoreLib.Process.ProcessHelper.IsAdmin().ToString());
            }
            catch
            {

            }
        }

        /// <summary>
        /// WPF requires an STA UI thread. The second attribute lets the catch block in Main also
        /// receive corrupted-state exceptions on .NET Framework.
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        public static int Main(string[] args)
        {
            try
            {
                Logger.Info("Parsing command line");
                
                var cnt = 0;
                var args_multirun = false;
                var args_min = false;
                var args_localcnn = false;

                // The args parameter is replaced by GetCommandLineArgs, whose element 0 is the
                // executable path. The loop sees that path too, but it matches no switch. For
                // example, "app.exe /Minimized /MULTIRUN" yields the path, then "/minimized" and
                // "/multirun".
                args = System.Environment.GetCommandLineArgs();
                var arg = GetNextArg(args, ref cnt);
                while (arg != null)
                {
                    // Starting the service skips the instance check and the UI entirely.
                    if (arg == RunAsHelper.StartNetLimiterServiceArgs)
                    {
                        NLInterop.NLSetup.StartNLSvc();
                        return 0;
                    }

                    // The next argument is taken as the value. "true" maps to 1, "false" to 0, and
                    // anything else is parsed as an integer, where a positive number enables the
                    // setting. For example, "/runonstartup 2" enables it and "0" disables it. A
                    // non-numeric or missing value leaves the setting unchanged. Every path
                    // returns 0.
                    if (arg == "/runonstartup")
                    {
                        Logger.Info("cmd: runonstartup");
                        arg = GetNextArg(args, ref cnt);
                        if (arg != null)
                        {
                            int sta;

                            if (arg == "true")
                            {
                                Logger.Info("cmd: runonstartup=true");
                                sta = 1;
                            }
                            else if (arg == "false")
                            {
                                Logger.Info("cmd: runonstartup=false");
                                sta = 0;
                            }
                            else if (!int.TryParse(arg, out sta))
                            {
                                Logger.Info("cmd: runonstartup={0}", sta);
                                return 0;
                            }

                            GeneralSettings.Default.RunOnStartup = sta > 0;
                        }

                        return 0;
                    }

                    // The exit code reports whether the action threw: 0 for success, 1 for an
                    // exception.
                    if (arg == "/install")
                    {
                        try
                        {
                            Install();
                            return 0;
                        }
                        catch
                        {
                            return 1;
                        }
                    }

                    if (arg == "/uninstall")
                    {
                        try
                        {
                            UnInstall();
                            return 0;
                        }
                        catch
                        {
                            return 1;
                        }
                    }

                    // The switches from here on only record flags and continue the loop.
                    // Unrecognised arguments are ignored.
                    if (arg == "/langdbg")
                    {
                        Logger.Info("cmd: /langdbg");
                        LangExtension.DebugMode = true;
                    }
                    else if (arg == "/multirun")
                    {
                        Logger.Info("cmd: /multirun");
                        args_multirun = true;
                    }
                    else if (arg == "/minimized")
                    {
                        Logger.Info("cmd: /minimized");
                        args_min = true;
                    }
                    else if (arg == "/localcnn")
                    {
                        Logger.Info("cmd: /localcnn");
                        args_localcnn = true;
                    }
                    else if (arg == "/resetsettings")
                    {
                        // Deletes the settings file at its default path. A failed delete is
                        // ignored and the launch goes on.
                        Logger.Info("cmd: /resetsettings");
                        var fn = NLSettings.GetDefaultPath();
                        if (File.Exists(fn))
                        {
                            try { File.Delete(fn); } catch { };
                        }
                    }

                    arg = GetNextArg(args, ref cnt);
                }

                // A failure anywhere in the instance check is swallowed, so the UI still starts.
                try
                {
                    if (!args_multirun)
                    {
                        LifecycleMon = new LifecycleMonitor("NLClientMultirun");

                        if (LifecycleMon.IsAlreadyRunning)
                        {
                            Logger.Info("exit: is already running");

                            // A minimized launch does not ask the running instance to show itself,
                            // but /localcnn still forwards its request. This process then exits
                            // with 0.
                            if (!args_min)
                            {
                                Logger.Debug("Sending life cycle signal");
                                LifecycleMon.Signal();
                            }

                            if (args_localcnn)
                            {
                                Logger.Debug("Sending connect locally signal");
                                LifecycleMon.SignalConnectLocally();
                            }

                            return 0;
                        }

                        // Handlers are attached before MonitorAsync starts listening, so a signal
                        // cannot arrive before a handler exists.
                        LifecycleMon.Signaled += LifecycleMon_Signaled;
                        LifecycleMon.ConnectLocallySignal += LifecycleMon_ConnectLocallySignal;
                        LifecycleMon.MonitorAsync();
                    }
                }
                catch
                {

                }

                // The culture is set before App.Main creates any windows.
                InitLangs();
                MainWindow.MainWindow.StartMinimized = args_min;
                App.Main();

                // Runs only after App.Main returns, that is, once the UI has shut down.
                LifecycleMon?.Dispose();
                return 0;
            }
            catch (Exception ex)
            {
                // The failure is logged and shown in the exception window if possible. It is then
                // rethrown, so the process still ends with an unhandled exception.
                Logger.Fatal(ex);

                try
                {
                    MainWindow.MainWindow.Current.OpenExceptionWindow(ex);
                }
                catch { }

                throw ex;
            }
        }

        /// <summary>
        /// Does nothing until the App exists and has captured a synchronization context. Send
        /// blocks the caller until the UI thread has run the delegate. ConnectLocally is called
        /// only while the main window is up and the MainVM exists.
        /// </summary>
        private static void LifecycleMon_ConnectLocallySignal(object sender, EventArgs e)
        {
            Logger.Debug("Connect locally signal");
            if (System.Windows.Application.Current is App app 
                && app.SynCtx != null)
            {
                app.SynCtx.Send((object s) =>
                {
                    if (app.MainWindow is MainWindow.MainWindow 
                        && Core.ViewModels.MainVM.Current != null)
                    {
                        Core.ViewModels.MainVM.Current.ConnectLocally(1, false);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Uses the same Send pattern to bring the main window back from the tray when a second
        /// launch signals.
        /// </summary>
        private static void LifecycleMon_Signaled(object sender, EventArgs e)
        {
            if (System.Windows.Application.Current is App app
                && app.SynCtx != null)
            {
                app.SynCtx.Send((object s) =>
                {
                    if (app.MainWindow is MainWindow.MainWindow win)
                    {
                        win.TrayShow();
                    }
                }, null);
            }
        }

        /// <summary>
        /// Advances ix past each element it returns. A null element also returns null, which ends
        /// the loop in Main even if later arguments exist. Lower-casing makes switch matching
        /// case-insensitive.
        /// </summary>
        public static string GetNextArg(string[] args, ref int ix)
        {
            if (args == null || ix >= args.Length)
                return null;
            return args[ix++]?.Trim().ToLower();
        }

        public static void Install()
        {

        }

        static void UnInstall()
        {
        }

        /// <summary>
        /// An empty or null LangId, or an unknown culture name, leaves the system UI culture in
        /// place. A valid culture becomes the default for new threads as well as the UI culture of
        /// the current thread.
        /// </summary>
        private static void InitLangs()
        {
            System.Globalization.CultureInfo ci = null;
            var langid = GeneralSettings.Default.LangId;
            if (!string.IsNullOrEmpty(langid))
            {
                Logger.Info("Setting language to {0}", langid);
                try
                {
                    ci = System.Globalization.CultureInfo.GetCultureInfo(langid);
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                    ci = null;
                }
                if (ci != null)
                {
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                }
                else
                {
                    Logger.Info("Failed to set lang: culture info not found");
                }
            }
            else
            {
                Logger.Info("Language id is null");
            }
        }
    }
}
