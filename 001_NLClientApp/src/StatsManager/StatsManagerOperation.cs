using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.Stats.TimeSelector;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// The statistics database operations Page2_Progress runs, through the client's statistics
    /// members: the database summary comes from a statistics query, and a new location is set
    /// on the client (the files move from this machine's folder when asked).
    /// </summary>
    public static class StatsManagerOperation
    {
        public static readonly TimeSpan QueryTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Summary of the database: its folder and the size of the files in it, the applications
        /// with data over the last TimeSelectorVM.AllYearsCount years and the first and last day
        /// holding traffic (both today while none holds any).
        /// </summary>
        public static Stats2DbInfo GetDbInfo(NLClient client)
        {
            DateTime now = DateTime.Now;
            var query = new Stats2Query
            {
                Name = "StatsMng-DBInfo-" + Guid.NewGuid(),
                Time = new StatsQueryTime { Start = new DateTime(now.Year - TimeSelectorVM.AllYearsCount + 1, 1, 1), End = now, Step = StatsTimeStep.Step5 }
            };
            query.ResultTypes.Add(StatsQueryResultType.AppDataList);
            query.ResultTypes.Add(StatsQueryResultType.TimePeriodDataList);

            var apps = new Dictionary<ushort, Stats2DbApp>();
            List<Stats2ResultDataTime> periods = null;
            using (var finished = new ManualResetEventSlim())
            {
                EventHandler<StatsQueryUpdateEventArgs> onUpdate = (s, e) =>
                {
                    if (e.QueryName != query.Name)
                        return;
                    var res = e.Results?.Results2;
                    if (res != null)
                    {
                        lock (apps)
                        {
                            foreach (var app in res.Apps)
                                apps[app.InternalId] = new Stats2DbApp { Id = app.InternalId, Path = app.Path, Sid = string.IsNullOrEmpty(app.Sid) ? null : app.Sid };
                            if (res.TimePeriods.Count > 0)
                                periods = res.TimePeriods;
                        }
                    }
                    if (e.Finished)
                        finished.Set();
                };

                client.StatsQueryUpdate += onUpdate;
                try
                {
                    client.StatsQuery(query);
                    if (!finished.Wait(QueryTimeout))
                    {
                        client.StatsStopQuery(query.Name);
                        throw new TimeoutException("The statistics query got no answer in time.");
                    }
                }
                finally
                {
                    client.StatsQueryUpdate -= onUpdate;
                }
            }

            var info = new Stats2DbInfo { Path = client.StatsFolderName, FileSize = GetFolderSize(client.StatsFolderName), FirstData = now.Date, LastData = now.Date };
            lock (apps)
            {
                info.Apps = apps.Values.ToList();
                var withData = periods == null ? new List<Stats2ResultDataTime>() : periods.Where(x => x.In + x.Out > 0).ToList();
                if (withData.Count > 0)
                {
                    info.FirstData = withData.First().Start;
                    info.LastData = withData.Last().Start;
                }
            }
            return info;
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

        private static ulong GetFolderSize(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return 0;
            ulong size = 0;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                size += (ulong)new FileInfo(file).Length;
            return size;
        }
    }
}
