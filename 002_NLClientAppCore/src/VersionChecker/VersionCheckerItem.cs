using NLClientApp.Core.MarkupExtensions;
using System;
using System.Windows;

namespace NLClientApp.Core.VersionChecker
{
    /// <summary>
    /// One product version from the version list, as the version checker window shows it.
    /// </summary>
    public class VersionCheckerItem
    {
        /// <summary>
        /// The version as written in the list, e.g. "5.3.2"; it names the downloaded installer
        /// and is what "don't remind me" stores.
        /// </summary>
        public string Version { get; set; }

        public string Build { get; set; }

        public string Date { get; set; }

        public string Remarks { get; set; }

        public bool IsTesting { get; set; }

        /// <summary>
        /// The page about this version (opened by the "Download" button).
        /// </summary>
        public string InfoLink { get; set; }

        /// <summary>
        /// The installer the "Update" button downloads and runs.
        /// </summary>
        public string DownloadLink { get; set; }

        /// <summary>
        /// True when this version is newer than the installed one.
        /// </summary>
        public bool IsNewer { get; set; }

        public string TestVersionInfo => IsTesting ? LangExtension.GetString("TitleBarTestingVersion") : "";

        /// <summary>
        /// The update buttons are offered only for a newer version that has a download.
        /// </summary>
        public Visibility VisibilityDL => IsNewer && !string.IsNullOrEmpty(DownloadLink) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility VisibilityNewVersion => IsNewer ? Visibility.Visible : Visibility.Collapsed;
    }
}
