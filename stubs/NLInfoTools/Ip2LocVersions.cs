// Stand-in for the maker's NLInfoTools library (NLInfoTools.Ip2LocVersions and its parts), which
// can't be had here; written from its callers (VersionCheckerWindow and its XAML bindings). The
// versions of the IP-location database: the installed ones and the one offered for download.
using System;

namespace NLInfoTools
{
    [Serializable]
    public class Ip2LocDbVersion
    {
        public Version Version { get; set; }

        public DateTime BuildDate { get; set; }

        /// <summary>
        /// The kind of database, e.g. "LITE DB1".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// True for the database that ships with the program.
        /// </summary>
        public bool IsDefault { get; set; }

        public string BuildDateString => BuildDate.ToShortDateString();

        public string ShortVersionString => Version == null ? "" : Version.ToString(2);

        public string TypeString => Type ?? "";
    }

    [Serializable]
    public class Ip2LocLocalVersions
    {
        /// <summary>
        /// The downloaded database, or null when only the default one is installed.
        /// </summary>
        public Ip2LocDbVersion MasterDbVersion { get; set; }

        public Ip2LocDbVersion DefaultDbVersion { get; set; }

        public Ip2LocDbVersion MasterDbOrDefVersion => MasterDbVersion ?? DefaultDbVersion;
    }

    [Serializable]
    public class Ip2LocRemoteVersion
    {
        public Ip2LocDbVersion Version { get; set; }
    }

    [Serializable]
    public class Ip2LocVersions
    {
        public Ip2LocLocalVersions Local { get; set; }

        public Ip2LocRemoteVersion Remote { get; set; }

        /// <summary>
        /// True when a remote version is known and is newer than the installed one (or nothing
        /// is installed).
        /// </summary>
        public bool IsNewVersionAvailable
        {
            get
            {
                var remote = Remote?.Version?.Version;
                if (remote == null)
                    return false;
                var local = Local?.MasterDbOrDefVersion?.Version;
                return local == null || remote > local;
            }
        }
    }
}
