/*
 * Drives the program-wide MainVM against a locally connected service and checks what reaches its
 * view models. The covered areas are the active-client switch and its events, filter updates
 * pushed from the service, app filters, plugin licence gating, the statistics-size notification
 * and installing the location database. Each test connects its own client, and Dispose closes
 * every client still listed. Because MainVM and the settings it reaches are shared, tests that
 * change files, folders or event subscriptions undo those changes in finally blocks.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

// MainVM is one per program: the test classes that use it run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NLClientApp.Tests
{
    /// <summary>
    /// MainVM is one per program, so these run in one class, one after another, each on a client
    /// connected to the service stand-in and closed at the end. The stand-in's licence covers no
    /// feature.
    /// </summary>
    public class MainVMTests : IDisposable
    {
        /// <summary>
        /// MainVM.Current is one object for the whole run, so every test instance sees the clients
        /// and handlers left by earlier ones.
        /// </summary>
        readonly MainVM _main = MainVM.Current;

        public void Dispose()
        {
            // Clients is copied first because closing a client removes it from that list, and
            // enumerating the live list would then fail.
            foreach (var client in _main.Clients.ToList())
                client.Model.Close();
        }

        [Fact]
        public void ConnectLocally_GivesAnOpenedActiveClient_AndClosingDropsIt()
        {
            var changes = new List<ActiveClientChangedEventArgs>();
            EventHandler<ActiveClientChangedEventArgs> handler = (s, e) => changes.Add(e);
            // The handler is attached before connecting so the event for the new active client is
            // recorded; Single below expects exactly one change during the connect.
            _main.ActiveClientChanged += handler;
            try
            {
                _main.ConnectLocally(1, true);

                var client = _main.ActiveClient;
                Assert.Equal(NLServiceState.Opened, client.Model.State);
                Assert.Contains(client, _main.Clients);
                Assert.Same(client, changes.Single().NewClient);
                Assert.Contains(client.Filters, x => x.Model.Name == "Any");

                client.Model.Close();

                Assert.Null(_main.ActiveClient);
                Assert.DoesNotContain(client, _main.Clients);
                // Closing the active client raises one more change, and its OldClient is the
                // closed client.
                Assert.Same(client, changes.Last().OldClient);
            }
            finally
            {
                // The handler is detached because MainVM outlives this test and would otherwise
                // keep filling this list during later tests.
                _main.ActiveClientChanged -= handler;
            }
        }

        /// <summary>
        /// Rules are left out: a RuleVM can't be built in this host (its HotKey's Key type lives
        /// in WindowsBase).
        /// </summary>
        [Fact]
        public void FilterChangesInTheService_ReachTheClientsFilters()
        {
            _main.ConnectLocally(1, true);
            var client = _main.ActiveClient;

            var model = client.Model.AddFilter(new Filter(FilterType.Throttle, "Web"));
            var flt = client.Filters.Single(x => x.Model.Id == model.Id);

            model.Name = "Web 2";
            // The update is applied to the existing filter view model in place; it is not
            // replaced, which is why the same instance must still be listed.
            client.Model.UpdateFilter(model);
            Assert.Same(flt, client.Filters.Single(x => x.Model.Id == model.Id));
            Assert.Equal("Web 2", flt.Name);

            client.Model.RemoveFilter(model);
            Assert.DoesNotContain(flt, client.Filters);
        }

        [Fact]
        public void GetOrCreateAppFilter_GivesTheStoredAppFilter_OrANewUnsavedOne()
        {
            _main.ConnectLocally(1, true);
            var client = _main.ActiveClient;
            var appId = new AppId(@"C:\apps\a.exe");

            // A filter that is not stored yet has InternalId 0 and is not in client.Filters.
            var created = client.GetOrCreateAppFilter(appId);
            Assert.Equal(0u, created.Model.InternalId);
            Assert.DoesNotContain(created, client.Filters);

            client.Model.AddFilter(created.Model);
            // Once stored, the same AppId finds the listed view model, which now has an id
            // assigned by the service.
            var stored = client.GetOrCreateAppFilter(appId);
            Assert.NotEqual(0u, stored.Model.InternalId);
            Assert.Contains(stored, client.Filters);
        }

        [Fact]
        public void LicenceGatedPanel_IsNotOffered_WhileAnUngatedOneIs()
        {
            _main.ConnectLocally(1, true);
            _main.RegisterPlugin(new PluginRegistration { Id = "TestOpen", Creator = () => "open" });
            // CheckLicense runs against the client's licence when registrations are listed; this
            // licence lacks the Filters feature, so only the ungated plugin shows.
            _main.RegisterPlugin(new PluginRegistration { Id = "TestGated", Creator = () => "gated", CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters) });

            var ids = NLClientVM.Current.PluginRegistrations.Select(x => x.Id).ToList();
            Assert.Contains("TestOpen", ids);
            Assert.DoesNotContain("TestGated", ids);
            // CreateInstance returns what the registration's Creator returns.
            Assert.Equal("open", NLClientVM.Current.PluginRegistrations.Single(x => x.Id == "TestOpen").CreateInstance());
        }

        /// <summary>
        /// The stand-in checks its statistics folder when StatsDbSizeNotif changes; the
        /// notification reaches MainVM through NLClientVM.
        /// </summary>
        [Fact]
        public void LargeStatsFolder_GivesANotificationWithItsText_AndDismissingRemovesIt()
        {
            // A folder with a unique name keeps runs from sharing files, and it is deleted
            // recursively even when an assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The 3 MiB of zeros only serves as the database file's size.
                File.WriteAllBytes(Path.Combine(folder, "stats.db"), new byte[3 * 1024 * 1024]);
                _main.ConnectLocally(1, true);
                var client = _main.ActiveClient;
                // The folder is set before the size setting, so the check that the size setting
                // triggers looks at this file.
                client.Model.StatsFolderName = folder;
                client.Model.StatsDbSizeNotif = 2;

                NotificationVM notification = null;
                // The notification arrives asynchronously, so the list is polled for up to ten
                // seconds, and the match is captured for the checks below.
                Assert.True(SpinWait.SpinUntil(() => (notification = _main.Notifications.FirstOrDefault(x => x.Client == client && x.Model.Type == NLNotificationType.StatsDbLarge)) != null, 10000));
                // The expected number is formatted with the current culture, as the message is, so
                // the decimal separator matches.
                Assert.Contains(3.0.ToString("F1") + " MiB", notification.Message);
                Assert.StartsWith("It is recommended", notification.Description);

                client.Model.DismissNotifications(new[] { notification.Id });
                // Dismissal is also asynchronous, so the removal is polled for.
                Assert.True(SpinWait.SpinUntil(() => !_main.Notifications.Contains(notification), 10000));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Installed as the version checker installs its download (a ZIP archive holding the CSV);
        /// the stand-in's database folder is set aside meanwhile.
        /// </summary>
        [Fact]
        public void InstalledLocationDb_GivesTheCountryOfAConnection()
        {
            _main.ConnectLocally(1, true);
            var client = _main.ActiveClient;
            // The service's database folder is moved to a uniquely named sibling so that no
            // version is found before the install, and it is moved back in the finally block.
            string dbFolder = client.Model.Ip2LocFolderName, saved = dbFolder + "." + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Path.GetTempPath(), "ip2location-2024.5.zip.download");
            if (Directory.Exists(dbFolder))
                Directory.Move(dbFolder, saved);
            try
            {
                // The archive holds one CSV entry whose rows are quoted start, end, country code
                // and country name.
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
                using (var csv = new StreamWriter(zip.CreateEntry("IP2LOCATION-LITE-DB1.CSV").Open()))
                {
                    csv.WriteLine("\"0\",\"16777215\",\"-\",\"-\"");
                    csv.WriteLine("\"3405803776\",\"3405804031\",\"AU\",\"Australia\"");
                }
                Assert.Null(client.Model.GetIp2LocVersion());

                Assert.Null(client.Model.InstallIp2LocDB(file));

                // The test expects the installed version to match the number in the download's
                // file name.
                Assert.Equal(new Version(2024, 5), client.Model.GetIp2LocVersion().MasterDbVersion.Version);
                // The loader ties the connection node view models to this client, through which
                // they look up the country.
                var loader = new ActivityLoader(client, new ActivityVM());
                var cnn = new NLCnnNodeVM(loader, new ConnectionNode { Id = 2, RemoteAddress = CoreLib.Net.IPAddress.Parse("203.0.113.7") });
                Assert.Equal("AU", cnn.CountryCode);
                // An address that falls in no row gives the country name "Unknown".
                Assert.Equal("Unknown", new NLCnnNodeVM(loader, new ConnectionNode { Id = 3, RemoteAddress = CoreLib.Net.IPAddress.Parse("198.51.100.1") }).Country);
            }
            finally
            {
                File.Delete(file);
                // The folder the install created is removed before the saved one is moved back,
                // because Directory.Move fails if the target exists.
                if (Directory.Exists(dbFolder))
                    Directory.Delete(dbFolder, true);
                if (Directory.Exists(saved))
                    Directory.Move(saved, dbFolder);
            }
        }
    }
}
