using NLClientApp.Core.Settings;
using System;

namespace NLClientApp.Core.VersionChecker
{
    /// <summary>
    /// What the version checker looks for, where it reads the version list from, and the versions
    /// the user chose to be no longer reminded of. Stored as one value in NLSettings.
    /// </summary>
    [Serializable]
    public class VersionCheckerSettings
    {
        static VersionCheckerSettings _default;

        public static VersionCheckerSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<VersionCheckerSettings>(nameof(VersionCheckerSettings), null);
                    if (_default == null)
                    {
                        _default = new VersionCheckerSettings();
                        NLSettings.Default.SetValue(nameof(VersionCheckerSettings), _default);
                    }
                }
                return _default;
            }
        }

        /// <summary>
        /// Automatic checks run only when enabled; a check the user asks for always runs.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool CheckForProduct { get; set; } = true;

        public bool CheckForLocDb { get; set; } = true;

        public bool IncludeTestingVersions { get; set; }

        public string IgnoredVersion { get; set; }

        public string IgnoredTestingVersion { get; set; }

        public string IgnoredLocDbVersion { get; set; }

        /// <summary>
        /// Address of the version list: an XML document with a "version" element per product
        /// version and an "ip2location" element for the location database (see
        /// VersionCheckerLoader).
        /// </summary>
        public string VersionListUrl { get; set; } = "https://product.example/versions.xml";
    }
}
