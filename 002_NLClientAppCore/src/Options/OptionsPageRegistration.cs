using NetLimiter.Service;
using System;
using System.Windows.Controls;

namespace NLClientApp.Core.Options
{
    /// <summary>
    /// A page of the options window: its id, name, the id of the tree node it goes under, and the
    /// factory that builds it when it is opened.
    /// </summary>
    public class OptionsPageRegistration
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public Func<UserControl> CreatePage { get; set; }

        /// <summary>
        /// The options window calls this for every page while a client is connected, so a page
        /// registered without a check accepts every licence.
        /// </summary>
        public Predicate<NLLicense> CheckLicense { get; set; } = lic => true;
    }
}
