/*
 * Exercises several statistics pieces on a client connected to the local service on port 4045.
 * They are the time selector's ranges and chart-bar navigation, the IpDataUpdater queue fed from
 * StatsQueryUpdate, the connection-history view model summing log events, and the statistics
 * manager operations. Two tests instead connect MainVM.Current locally and open real loopback TCP
 * connections, so the service records traffic that they then look for in the history or the
 * statistics database. Answers arrive through events, so waits use SpinWait or wait handles with
 * ten-second limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.CnnHistory;
using NLClientApp.Core.ViewModels;
using NLClientApp.Stats;
using NLClientApp.Stats.TimeSelector;
using NLClientApp.StatsManager;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Statistics, connection history and the statistics manager, on a client connected to the
    /// service stand-in. The screens themselves (Stats2Control, CnnLog, CnnHistory, StatsMngWindow,
    /// Page2_Progress) are WPF and stay out; so does CnnLog's row filter, which lives in the
    /// UserControl and reads its combo boxes.
    /// </summary>
    public class StatsTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own client, connected in the constructor and closed in Dispose.
        /// </summary>
        readonly NLClient _client = new NLClient();

        public StatsTests()
        {
            _client.Connect("localhost", 4045, null, null);
        }

        public void Dispose()
        {
            _client.Close();
        }

        [Fact]
        public void TimeSelector_StartsOnTheCurrentHour_AndAChartBarIndexPicksTheMatchingFinerItem()
        {
            // The selector is expected to start on a ValueHour item spanning one hour, and its
            // item list must have no Now entry.
            var ts = new TimeSelectorVM(TimeSelectorItemType.ValueHour, TimeSelectorItemType.LastHour);
            Assert.Equal(TimeSelectorItemType.ValueHour, ts.SelectedItem.ItemType);
            Assert.Equal(TimeSpan.FromHours(1), ts.EndTime - ts.StartTime);
            Assert.DoesNotContain(ts.Items, x => x.ItemType == TimeSelectorItemType.Now);
            int changes = 0;
            ts.TimeSelectionChanged += (s, e) => changes++;

            ts.SelectedItem = ts.Items.Single(x => x.ItemType == TimeSelectorItemType.ThisYear);
            int year = ts.StartTime.Value.Year;
            Assert.Equal(new DateTime(year, 1, 1), ts.StartTime);
            Assert.Equal(new DateTime(year + 1, 1, 1), ts.EndTime);
            // Items after SelectorToChartPosition are the chart's bars; for ThisYear they are the
            // twelve months.
            Assert.Equal(12, ts.Items.Skip(ts.SelectorToChartPosition).Count(x => x.ItemType == TimeSelectorItemType.ValueMonth));

            // Bar 1 of the year's chart is February; its items are then its days.
            ts.SelectedItem = ts.Items[1 + ts.SelectorToChartPosition];
            // The query covers exactly the chosen month, from the start of that month to the start
            // of the next. The item count past the offset then equals the month's days, 28 or 29.
            // Two selections were made, so TimeSelectionChanged fired twice.
            StatsQueryTime time = ts.GetStatsQueryTime();
            Assert.Equal(new DateTime(year, 2, 1), time.Start);
            Assert.Equal(new DateTime(year, 3, 1), time.End);
            Assert.Equal(DateTime.DaysInMonth(year, 2), ts.Items.Count - ts.SelectorToChartPosition);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void TimeSelector_CustomKeepsTheRangeSet_WhileTheOthersFollowTheClock()
        {
            // Now is expected to span the last ten minutes.
            var ts = new TimeSelectorVM(TimeSelectorItemType.ValueMin10, TimeSelectorItemType.Now);
            ts.SelectedItem = ts.Items.Single(x => x.ItemType == TimeSelectorItemType.Now);
            Assert.Equal(TimeSpan.FromMinutes(10), ts.EndTime - ts.StartTime);

            ts.SelectedItem = ts.Items.Single(x => x.ItemType == TimeSelectorItemType.Custom);
            ts.StartTime = new DateTime(2020, 5, 1);
            ts.EndTime = new DateTime(2020, 5, 3);
            // After UpdateDateTime, the Custom range is still the one that was set, and
            // GetStatsQueryTime returns it unchanged.
            ts.UpdateDateTime();

            Assert.Equal(new DateTime(2020, 5, 1), ts.GetStatsQueryTime().Start);
            Assert.Equal(new DateTime(2020, 5, 3), ts.GetStatsQueryTime().End);
        }

        [Fact]
        public void IpDataUpdater_HandsOnTheStandInsStatsAnswer_AndDropsTasksOfRemovedStamps()
        {
            var updater = new IpDataUpdater(1);
            var got = new List<IpDataUpdaterEventArgs>();
            var last = new ManualResetEventSlim();
            // DataAcquired is raised off the test thread, so the list is locked. q2 is queued
            // last, so its arrival releases the wait.
            updater.DataAcquired += (s, e) =>
            {
                lock (got)
                    got.Add(e);
                if (e.Stamp == "q2")
                    last.Set();
            };
            // Each stats answer from the service is queued as a ResultLoad task under its query
            // name, which is also the stamp the updater checks against.
            EventHandler<StatsQueryUpdateEventArgs> onUpdate = (s, e) => updater.AddTask(0, null, e, IpDataUpdaterTaskType.ResultLoad, e.QueryName);
            _client.StatsQueryUpdate += onUpdate;
            try
            {
                var query = new Stats2Query { Name = "q1", Time = new StatsQueryTime { Start = new DateTime(2024, 3, 1, 10, 0, 0), End = new DateTime(2024, 3, 1, 12, 0, 0), Step = StatsTimeStep.Step3 } };
                query.ResultTypes.Add(StatsQueryResultType.TimePeriodDataList);
                // The stamp is registered before the query is sent, so that the answer is expected
                // to pass through.
                updater.AddStamp("q1");
                _client.StatsQuery(query);
                // Waits until the answer to q1 has arrived.
                SpinWait.SpinUntil(() => { lock (got) return got.Count > 0; }, 10000);

                // Once q1's stamp is removed, a task for q1 and one with an unregistered stamp are
                // expected to be dropped. Only q2 gets through, so the events end up as q1, from
                // the service, followed by q2.
                updater.RemoveStamp("q1");
                updater.AddStamp("q2");
                updater.AddTask(0, null, null, IpDataUpdaterTaskType.ResultLoad, "q1");
                updater.AddTask(0, null, null, IpDataUpdaterTaskType.ResultLoad, "unknown");
                updater.AddTask(0, null, null, IpDataUpdaterTaskType.ResultLoad, "q2");
                Assert.True(last.Wait(10000));
            }
            finally
            {
                _client.StatsQueryUpdate -= onUpdate;
            }

            Assert.Equal(new[] { "q1", "q2" }, got.Select(x => x.Stamp));
        }

        [Fact]
        public void CnnHistory_SumsTheLogPerAppAddressAndPort_OnlyForItsLastRequest()
        {
            // NewRequest builds a GetLogs request starting at the selector's start time. Its Name
            // is what Add later matches answers against.
            var vm = new CnnHistVM();
            CnnLogEventFilter request = vm.NewRequest();
            Assert.Equal(CnnLogAction.GetLogs, request.Action);
            Assert.Equal(vm.TimeSelector.StartTime, request.TimeInvervals.Single().Start);

            var app = new AppId(@"C:\apps\a.exe");
            var ip = CoreLib.Net.IPAddress.Create(System.Net.IPAddress.Parse("192.0.2.7"));
            var t0 = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            // The events are two closed transfers on port 443 (100 in and 50 out, then 10 in and 5
            // out), connect events on ports 443 and 80, and a listen on port 8080 with no remote
            // address.
            var events = new List<CnnLogEvent>
            {
                new CnnLogEvent { appId = app, type = CnnEventType.Cnn, rAddr = ip, rPort = 443, startTime = t0, endTime = t0 },
                new CnnLogEvent { appId = app, type = CnnEventType.Closed, rAddr = ip, rPort = 443, startTime = t0, endTime = t0.AddMinutes(1), dataIn = 100, dataOut = 50 },
                new CnnLogEvent { appId = app, type = CnnEventType.Closed, rAddr = ip, rPort = 443, startTime = t0.AddMinutes(2), endTime = t0.AddMinutes(3), dataIn = 10, dataOut = 5 },
                new CnnLogEvent { appId = app, type = CnnEventType.Cnn, rAddr = ip, rPort = 80, startTime = t0, endTime = t0 },
                new CnnLogEvent { appId = app, type = CnnEventType.Listen, lPort = 8080, startTime = t0, endTime = t0 }
            };

            // An answer under another request name is ignored and returns null. The matching one
            // yields two rows, one per remote port (443 and 80), and the listen event adds no row.
            Assert.Null(vm.Add(new CnnEventLogUpdateEventArgs("older request", events, t0, true)));
            Assert.Equal(2, vm.Add(new CnnEventLogUpdateEventArgs(request.Name, events, t0, true)).Count);

            var row = vm.Items.Single(x => x.Port == 443);
            // The row sums 100+10=110 bytes in and 50+5=55 bytes out. First transfer is the
            // earliest start and last transfer the latest end, three minutes later, both converted
            // to local time.
            Assert.Equal(110UL, row.DataIn);
            Assert.Equal(55UL, row.DataOut);
            Assert.Equal(t0.ToLocalTime(), row.FirstTransfer);
            Assert.Equal(t0.AddMinutes(3).ToLocalTime(), row.LastTransfer);
            Assert.Equal(2, vm.Items.Count);
        }

        /// <summary>
        /// Showing the history of a filter node asks the service for the connections the filter
        /// matches: a loopback connection is in a loopback filter's history and in its process's,
        /// not in the Internet zone's.
        /// </summary>
        [Fact]
        public void CnnHistory_OfAFilterNode_ListsOnlyTheConnectionsItMatches()
        {
            // Connects MainVM.Current locally so the service sees this process's real sockets; the
            // client is closed in finally.
            MainVM.Current.ConnectLocally(1, true);
            NLClientVM client = MainVM.Current.ActiveClient;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(IPAddress.Loopback, port);
                // Waits until the service lists a connection to the listener's port.
                Assert.True(SpinWait.SpinUntil(() => client.Model.Nodes.OfType<ConnectionNode>().Any(x => x.RemotePort == port), 10000));
                // A filter made only of the loopback-traffic function, added on the service, which
                // returns its Id.
                var loopFilter = new Filter("Loopback");
                loopFilter.Functions.Add(new FFIsLoopbackTraffic());
                string loopId = client.Model.AddFilter(loopFilter).Id;

                var vm = new CnnHistVM();
                vm.SetNode(client.Filters.Single(x => x.Model.Id == loopId));
                Assert.Contains(LoadHistory(client.Model, vm), x => x.Port == port);
                // The Internet zone must not match a loopback connection.
                vm.SetNode(client.Filters.Single(x => x.Model.Name == "Internet"));
                Assert.DoesNotContain(LoadHistory(client.Model, vm), x => x.Port == port);
                // A filter for this process's id matches too, since the connecting socket belongs
                // to this process.
                string pidId = client.Model.AddFilter(client.CreatePidFilter((ulong)Environment.ProcessId).Model).Id;
                vm.SetNode(client.Filters.Single(x => x.Model.Id == pidId));
                Assert.Contains(LoadHistory(client.Model, vm), x => x.Port == port);
            }
            finally
            {
                tcp.Close();
                listener.Stop();
                client.Model.Close();
            }
        }

        /// <summary>
        /// Sends a new request and waits up to ten seconds for the answer bearing its name; answers
        /// to other requests are passed over. The handler is then removed, and vm.Items holds that
        /// answer's rows.
        /// </summary>
        static List<CnnHistItem> LoadHistory(NLClient client, CnnHistVM vm)
        {
            CnnLogEventFilter request = vm.NewRequest();
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<CnnEventLogUpdateEventArgs> onUpdate = (s, e) =>
                {
                    if (e.Name == request.Name)
                    {
                        vm.Add(e);
                        done.Set();
                    }
                };
                client.CnnEventLogUpdate += onUpdate;
                client.GetCnnLog(request);
                Assert.True(done.Wait(10000));
                client.CnnEventLogUpdate -= onUpdate;
            }
            return vm.Items.ToList();
        }

        /// <summary>
        /// A loopback connection of this process and one of a shell (two applications), opened
        /// and closed; then each operation of the statistics manager, as Page2_Progress runs it,
        /// in a statistics folder of the test's own.
        /// </summary>
        [Fact]
        public void StatsManager_DeleteByTimeEmptiesTheRange_AndTheOtherOperationsChangeTheDbInfo()
        {
            // The start is taken before any traffic, so the later deletion range covers all of it.
            DateTime start = DateTime.UtcNow;
            MainVM.Current.ConnectLocally(1, true);
            NLClient client = MainVM.Current.ActiveClient.Model;
            string root = Path.Combine(Path.GetTempPath(), "StatsTests-" + Guid.NewGuid());
            // Stats go to a fresh temp folder, and loopback saving is on because all traffic in
            // this test is loopback.
            client.StatsFolderName = Path.Combine(root, "old");
            client.StatsSaveLoopback = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Returns the application paths in the statistics database at the moment of each call.
            Func<IEnumerable<string>> apps = () => StatsManagerOperation.GetDbInfo(client).Apps.Select(x => x.Path).ToList();
            try
            {
                // bash opens a TCP connection to the listener through /dev/tcp on descriptor 3 and
                // reads from it for up to ten seconds. This gives the database a second
                // application.
                using (var shell = Process.Start("bash", "-c \"exec 3<>/dev/tcp/127.0.0.1/" + port + "; read -t 10 <&3\""))
                {
                    Assert.True(SpinWait.SpinUntil(() => listener.Pending(), 10000));
                    TcpClient accepted = listener.AcceptTcpClient();
                    // Waits for both this process and bash to appear in the database. Closing the
                    // accepted socket then ends bash's read, so bash exits.
                    Assert.True(SpinWait.SpinUntil(() => apps().Count(x => x == Environment.ProcessPath || Path.GetFileName(x) == "bash") == 2, 10000));
                    accepted.Close();
                    Assert.True(shell.WaitForExit(10000));
                }
                // Waits until no open connection to the port remains, so that end falls after the
                // last recorded transfer.
                Assert.True(SpinWait.SpinUntil(() => !client.Nodes.OfType<ConnectionNode>().Any(x => x.RemotePort == port && !x.IsClosed), 10000));
                DateTime end = DateTime.UtcNow;

                Stats2DbInfo info = StatsManagerOperation.GetDbInfo(client);
                Stats2DbApp self = info.Apps.Single(x => x.Path == Environment.ProcessPath);
                Stats2DbApp bash = info.Apps.Single(x => Path.GetFileName(x.Path) == "bash");
                // FirstData is compared in local time, hence ToLocalTime.
                Assert.True(info.FirstData <= end.ToLocalTime());

                // Merging bash into this process's entry is expected to remove bash from the list.
                StatsManagerOperation.Merge(client, new StatsManagerValues { Type = SMType.Merge, AppIdList = new List<long> { bash.Id, self.Id }, MergeAppId = self.Id });
                Assert.DoesNotContain(bash.Path, apps());

                // Deleting both transfer and connection data from start to end must leave no
                // record at or before end.
                StatsManagerOperation.DeleteDataByTime(client, new StatsManagerValues { Type = SMType.DeleteDataByTime, Start = start, End = end, DelTrnData = true, DelCnnData = true });
                info = StatsManagerOperation.GetDbInfo(client);
                Assert.True(info.FirstData > end.ToLocalTime(), "a record is left in the deleted range");
                // The listener is still open: its connection goes on after the range.
                Assert.Contains(self.Path, info.Apps.Select(x => x.Path));

                // Deleting this process's application removes it from the list.
                StatsManagerOperation.Delete(client, new StatsManagerValues { Type = SMType.Delete, AppIdList = new List<long> { self.Id } });
                Assert.DoesNotContain(self.Path, apps());

                using (var tcp = new TcpClient())
                {
                    // A new connection records this process again, so DeleteDatabase has data to
                    // remove.
                    tcp.Connect(IPAddress.Loopback, port);
                    Assert.True(SpinWait.SpinUntil(() => apps().Contains(self.Path), 10000));
                    StatsManagerOperation.DeleteDatabase(client);
                    Assert.DoesNotContain(self.Path, apps());
                }

                // A 300-byte stats.db in the old folder gives the move a file to carry. After
                // ChangeLocation with MoveDBFile, the reported path is the new folder and the file
                // exists only there.
                File.WriteAllBytes(Path.Combine(root, "old", "stats.db"), new byte[300]);
                StatsManagerOperation.ChangeLocation(client, new StatsManagerValues { Type = SMType.ChangeLocation, NewDBLocation = Path.Combine(root, "new"), MoveDBFile = true });
                Assert.Equal(Path.Combine(root, "new"), StatsManagerOperation.GetDbInfo(client).Path);
                Assert.True(File.Exists(Path.Combine(root, "new", "stats.db")));
                Assert.False(File.Exists(Path.Combine(root, "old", "stats.db")));
            }
            finally
            {
                // Stops the listener, closes the client and removes the whole temp folder,
                // including both locations.
                listener.Stop();
                client.Close();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void StatsItemData_AddsResultsWithTheirShares_AndSortsByDownloadDescending()
        {
            var a = new StatsItemData();
            // As the asserts show, DataIn sums the first arguments, 1500+1500=3000, and both
            // shares come out at 50.
            a.AddResultValue(1500, 0, 6000, 0);
            a.AddResultValue(1500, 10, 6000, 20);
            Assert.Equal(3000UL, a.DataIn);
            Assert.Equal(50, a.PercIn);
            Assert.Equal(50, a.PercOut);

            var b = new StatsItemData { DataIn = 100 };
            var c = new StatsItemData();
            var list = new List<StatsItemData> { b, c, a };
            // CompareByDownload orders by DataIn, largest first: 3000, then 100, then 0.
            list.Sort(StatsItemData.CompareByDownload);
            Assert.Equal(new[] { a, b, c }, list);
        }
    }
}
