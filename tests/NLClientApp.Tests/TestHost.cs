using System;
using System.IO;

namespace NLClientApp.Tests
{
    /// <summary>
    /// What this test host lacks: WPF's WindowsBase, which a rule view model needs.
    /// </summary>
    static class TestHost
    {
        /// <summary>
        /// Runs the action, passing over the WindowsBase load that fails once the service has
        /// done its part (e.g. NLClientVM answering a stored rule by building its RuleVM).
        /// </summary>
        public static void IgnoringWindowsBase(Action action)
        {
            try
            {
                action();
            }
            catch (FileNotFoundException ex) when (ex.FileName.StartsWith("WindowsBase"))
            {
            }
        }
    }
}
