// Stand-in for the maker's CoreLib library (CoreLib.Process.ProcessHelper), which can't be had
// here; written from its callers. Opens links through the shell and restarts this program.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CoreLib.Wpf;

namespace CoreLib.Process
{
    public static class ProcessHelper
    {
        /// <summary>
        /// True when this process runs elevated (an administrator on Windows, root elsewhere).
        /// </summary>
        public static bool IsAdmin()
        {
            return Environment.IsPrivilegedProcess;
        }

        /// <summary>
        /// Opens a URL (or file) with the program the system has for it. Throws on failure.
        /// </summary>
        public static void RunLink(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentException("Link must not be empty", nameof(url));

            using (System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
            {
            }
        }

        /// <summary>
        /// Like RunLink, but a failure only gives false.
        /// </summary>
        public static bool TryRunLink(string url)
        {
            try
            {
                RunLink(url);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("ProcessHelper: cannot open '{0}': {1}", url, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts this program again with the given arguments (elevated when asAdmin is true) and
        /// shuts this instance down. The single-instance guard is let go first, so the new
        /// instance does not take this one for a running copy. Throws when the new instance
        /// cannot be started; this one then keeps running.
        /// </summary>
        public static void Restart(bool asAdmin, string args)
        {
            var psi = CreateRestartInfo(args);
            psi.UseShellExecute = true;
            if (asAdmin)
                psi.Verb = "runas";

            LifecycleMonitor.ReleaseAll();
            using (System.Diagnostics.Process.Start(psi))
            {
            }

            Shutdown();
        }

        static ProcessStartInfo CreateRestartInfo(string args)
        {
            var path = Environment.ProcessPath;
            var name = Path.GetFileNameWithoutExtension(path ?? "");

            // Run through the dotnet host: the program is the entry assembly given to it.
            if (string.Equals(name, "dotnet", StringComparison.OrdinalIgnoreCase))
            {
                var entry = Assembly.GetEntryAssembly()?.Location;
                return new ProcessStartInfo(path, "\"" + entry + "\"" + (string.IsNullOrEmpty(args) ? "" : " " + args));
            }

            return new ProcessStartInfo(path, args ?? "");
        }

        /// <summary>
        /// Asks a running WPF application to shut down (found by reflection, so that this library
        /// needs no WPF); without one, the process exits.
        /// </summary>
        static void Shutdown()
        {
            var wpf = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "PresentationFramework");
            var appType = wpf?.GetType("System.Windows.Application");
            var app = appType?.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            var shutdown = appType?.GetMethod("Shutdown", Type.EmptyTypes);

            if (app != null && shutdown != null)
                shutdown.Invoke(app, null);
            else
                Environment.Exit(0);
        }
    }
}
