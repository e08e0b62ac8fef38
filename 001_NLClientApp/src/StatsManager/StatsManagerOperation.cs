using System;
using System.IO;
using System.Linq;
using NetLimiter.Service;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// The statistics database operations Page2_Progress runs, through the client's statistics
    /// members: the database summary and the changes to the data come from the service, and a new
    /// location is set on the client (the files move from this machine's folder when asked).
    /// </summary>
    public static class StatsManagerOperation
    {
        /// <summary>
        /// Summary of the database: its folder and the size of the files in it, the applications
        /// it holds data of and the times of its first and last record.
        /// </summary>
        public static Stats2DbInfo GetDbInfo(NLClient client)
        {
            return client.GetStatsDbInfo();
        }

        /// <summary>Deletes the data of the applications in values.AppIdList.</summary>
        public static void Delete(NLClient client, StatsManagerValues values)
        {
            client.StatsDeleteApps(values.AppIdList.Select(x => (ushort)x));
        }

        /// <summary>Merges the data of the applications in values.AppIdList into values.MergeAppId.</summary>
        public static void Merge(NLClient client, StatsManagerValues values)
        {
            client.StatsMergeApps(values.AppIdList.Select(x => (ushort)x), (ushort)values.MergeAppId);
        }

        public static void DeleteDatabase(NLClient client)
        {
            client.StatsDeleteAll();
        }

        /// <summary>Deletes the transfer and/or connection data between values.Start and values.End (UTC).</summary>
        public static void DeleteDataByTime(NLClient client, StatsManagerValues values)
        {
            client.StatsDeleteByTime(values.Start, values.End, values.DelTrnData, values.DelCnnData);
        }

        public static void ImportNL4Db(NLClient client, StatsManagerValues values)
        {
            client.StatsImportDb(values.NL4DBLocation, values.IsImpNL4, values.ImpTrnData, values.ImpCnnData);
        }

        /// <summary>
        /// Moves the files of the current folder into the new one when values.MoveDBFile is set,
        /// then gives the client the new folder.
        /// </summary>
        public static void ChangeLocation(NLClient client, StatsManagerValues values)
        {
            string oldFolder = client.StatsFolderName;
            if (values.MoveDBFile && !string.IsNullOrEmpty(oldFolder) && Directory.Exists(oldFolder))
            {
                Directory.CreateDirectory(values.NewDBLocation);
                foreach (string file in Directory.GetFiles(oldFolder))
                    File.Move(file, Path.Combine(values.NewDBLocation, Path.GetFileName(file)));
            }
            client.StatsFolderName = values.NewDBLocation;
        }
    }
}
