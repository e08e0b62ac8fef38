// Stand-in for the service client API library (the statistics database operations of the
// statistics manager), written from its callers in 00*/src; LocalService.StatsDb does the work.
using System;
using System.Collections.Generic;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        /// <summary>The statistics folder, the size of its files, the applications recorded and the first and last record.</summary>
        public Stats2DbInfo GetStatsDbInfo()
        {
            return Svc.GetStatsDbInfo();
        }

        /// <summary>Deletes the statistics of the applications (Stats2DbApp.Id).</summary>
        public void StatsDeleteApps(IEnumerable<ushort> appIds)
        {
            Svc.StatsDeleteApps(appIds);
        }

        /// <summary>Moves the statistics of the applications to the target application.</summary>
        public void StatsMergeApps(IEnumerable<ushort> appIds, ushort targetAppId)
        {
            Svc.StatsMergeApps(appIds, targetAppId);
        }

        /// <summary>Deletes all the statistics.</summary>
        public void StatsDeleteAll()
        {
            Svc.StatsDeleteAll();
        }

        /// <summary>Deletes the transfer data and/or the connection data of a time range.</summary>
        public void StatsDeleteByTime(DateTime start, DateTime end, bool transferData, bool cnnData)
        {
            Svc.StatsDeleteByTime(start, end, transferData, cnnData);
        }

        /// <summary>
        /// Imports the transfer and/or connection data of a statistics database file (isNL4: of
        /// the old, version 4, format). The stand-in can't read such a file and always refuses.
        /// </summary>
        public void StatsImportDb(string path, bool isNL4, bool transferData, bool cnnData)
        {
            Svc.StatsImportDb(path);
        }
    }
}
