namespace NLClientApp.StatsManager
{
    /// <summary>
    /// One application row of the statistics manager: its path and id in the statistics
    /// database, and the sizes shown for it (MiB).
    /// </summary>
    public class StatsAppData
    {
        public bool Checked { get; set; }

        public string Path { get; set; }

        /// <summary>The file name part of Path.</summary>
        public string File
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>The application's id in the statistics database.</summary>
        public long Id { get; set; }

        public bool Exists { get; set; }

        public double DataIn { get; set; }

        public double DataOut { get; set; }

        public double DiskSpace { get; set; }

        /// <summary>The SID of a service application, in text form, or null.</summary>
        public string Sid { get; set; }

        public string SidName { get; set; }

        public string Desc { get; set; }
    }
}
