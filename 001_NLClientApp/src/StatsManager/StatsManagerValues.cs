using System;
using System.Collections.Generic;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// An operation on the statistics database for Page2_Progress to run: Type says which one,
    /// and each operation reads only its own fields.
    /// </summary>
    public class StatsManagerValues
    {
        public SMType Type { get; set; }

        /// <summary>Delete and Merge: the applications (paths, and their database ids at the same index).</summary>
        public List<string> AppList { get; set; }

        public List<long> AppIdList { get; set; }

        /// <summary>Merge: the application the others are merged into.</summary>
        public string MergeApp { get; set; }

        public long MergeAppId { get; set; }

        /// <summary>DeleteDataByTime: the range (UTC) and what to delete in it.</summary>
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool DelTrnData { get; set; }

        public bool DelCnnData { get; set; }

        /// <summary>ImportNL4DB: the source database and what to import from it.</summary>
        public string NL4DBLocation { get; set; }

        public bool IsImpNL4 { get; set; }

        public bool ImpTrnData { get; set; }

        public bool ImpCnnData { get; set; }

        /// <summary>ChangeLocation: the new database folder, and whether the files move there.</summary>
        public string NewDBLocation { get; set; }

        public bool MoveDBFile { get; set; }
    }
}
