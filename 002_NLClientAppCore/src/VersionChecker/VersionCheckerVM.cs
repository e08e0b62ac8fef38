using NLInfoTools;
using System.Collections.Generic;

namespace NLClientApp.Core.VersionChecker
{
    /// <summary>
    /// The result of a version check (VersionCheckerLoader.Load) and the progress of the updates
    /// the version checker window runs from it.
    /// </summary>
    public class VersionCheckerVM : ViewModel
    {
        /// <summary>
        /// Loaded once the version list was read; None while loading or after a failed check.
        /// </summary>
        public VersionCheckerLoadState State { get; set; }

        public List<VersionCheckerItem> Items { get; } = new List<VersionCheckerItem>();

        /// <summary>
        /// The installed and the offered location database; null when it was not checked or no
        /// local service is connected.
        /// </summary>
        public Ip2LocVersions Ip2LocVers { get; set; }

        /// <summary>
        /// True when the check offers a product version or a location database; an automatic
        /// check opens its window only then.
        /// </summary>
        public bool HasNewVersion => Items.Count > 0 || (Ip2LocVers != null && Ip2LocVers.IsNewVersionAvailable);

        string _netLimiterDownloadProgressText;
        /// <summary>
        /// The product check's error, or how the installer download goes.
        /// </summary>
        public string NetLimiterDownloadProgressText
        {
            get { return _netLimiterDownloadProgressText; }
            set { SetProperty(ref _netLimiterDownloadProgressText, value); }
        }

        bool _isProductDownloadInProgress;
        public bool IsProductDownloadInProgress
        {
            get { return _isProductDownloadInProgress; }
            set { SetProperty(ref _isProductDownloadInProgress, value); }
        }

        string _ip2LocDbUpdateProgressText;
        /// <summary>
        /// The location database check's error, or how its download and install go.
        /// </summary>
        public string Ip2LocDbUpdateProgressText
        {
            get { return _ip2LocDbUpdateProgressText; }
            set { SetProperty(ref _ip2LocDbUpdateProgressText, value); }
        }

        bool _ip2LocDbErrorOccurred;
        /// <summary>
        /// The offered location database could not be read although a local service is
        /// connected: the text shows in red and the database can still be downloaded.
        /// </summary>
        public bool Ip2LocDbErrorOccurred
        {
            get { return _ip2LocDbErrorOccurred; }
            set { SetProperty(ref _ip2LocDbErrorOccurred, value); }
        }

        bool _ip2LocDbIsUpdateInProgress;
        public bool Ip2LocDbIsUpdateInProgress
        {
            get { return _ip2LocDbIsUpdateInProgress; }
            set { SetProperty(ref _ip2LocDbIsUpdateInProgress, value); }
        }

        int _ip2LocDbUpdateProgressPercentage;
        public int Ip2LocDbUpdateProgressPercentage
        {
            get { return _ip2LocDbUpdateProgressPercentage; }
            set { SetProperty(ref _ip2LocDbUpdateProgressPercentage, value); }
        }
    }
}
