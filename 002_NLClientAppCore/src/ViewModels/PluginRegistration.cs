using NetLimiter.Service;
using System;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// A panel the program offers: its id (the key the saved layouts and tabs use), names, default
    /// size and the factory that builds it. A panel with CheckLicense is offered only when the
    /// active client's licence passes it.
    /// </summary>
    public class PluginRegistration
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int DefaultWidth { get; set; }
        public int DefaultHeight { get; set; }
        public Func<object> Creator { get; set; }
        public Predicate<NLLicense> CheckLicense { get; set; }
        public bool ShowInWindowMenu { get; set; }

        /// <summary>
        /// A new panel on every call; null when no Creator is set.
        /// </summary>
        public object CreateInstance()
        {
            return Creator?.Invoke();
        }
    }
}
