/*
 * Serves a fixed XML version list from a local HttpListener on a free port and points the shared
 * VersionCheckerSettings at it. The tests then call VersionCheckerLoader.Load with true or false.
 * The constructor resets every setting the tests rely on, because one settings object serves the
 * whole program. Dispose closes the listener, which ends the serving loop.
 */
using NLClientApp.Core.VersionChecker;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The version checker reads its list from a local HTTP server started here. The location
    /// database check is off (it asks the active client of MainVM). VersionCheckerSettings is one
    /// per program, so every test sets what it relies on.
    /// </summary>
    public class VersionCheckerTests : IDisposable
    {
        /// <summary>
        /// The list mixes cases: an old release, a newer release with a build and an info link, a
        /// newer testing version, an older testing version, and an entry with an unparsable number
        /// that the tests expect to be left out.
        /// </summary>
        const string List =
            "<versions>" +
            "<version number='0.0.1' date='2020-01-01' download='http://localhost/old.exe'>old</version>" +
            "<version number='999.0' build='9990' date='2030-01-01' info='http://localhost/info' download='http://localhost/new.exe'>new</version>" +
            "<version number='999.1' testing='true' download='http://localhost/test.exe'>testing</version>" +
            "<version number='1.0' testing='true'>older testing</version>" +
            "<version number='bad'>skipped</version>" +
            "</versions>";

        readonly HttpListener _server = new HttpListener();
        readonly VersionCheckerSettings _settings = VersionCheckerSettings.Default;

        public VersionCheckerTests()
        {
            // Binding a loopback socket to port 0 lets the system pick a free port. The socket is
            // stopped right away so that HttpListener can take the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server.Prefixes.Add("http://localhost:" + port + "/");
            _server.Start();
            // Serve runs in the background for as long as the listener is open.
            Task.Run(Serve);

            _settings.VersionListUrl = "http://localhost:" + port + "/versions.xml";
            _settings.IsEnabled = true;
            _settings.CheckForProduct = true;
            _settings.CheckForLocDb = false;
            _settings.IncludeTestingVersions = true;
            _settings.IgnoredVersion = null;
            _settings.IgnoredTestingVersion = null;
        }

        async Task Serve()
        {
            try
            {
                while (true)
                {
                    // Every request, whatever its path, gets the same list back.
                    var ctx = await _server.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(List);
                    ctx.Response.ContentType = "text/xml";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContextAsync throw, which ends Serve
            // through its catch.
            _server.Close();
        }

        [Fact]
        public void UserCheck_ListsTheLatestReleaseAndANewerTestingVersion()
        {
            // With testing versions included and nothing ignored, only 999.0 and 999.1 remain, in
            // list order, both marked as newer. The old release, the older testing version and the
            // unparsable entry are dropped. Ip2LocVers stays null because CheckForLocDb is off.
            var vm = VersionCheckerLoader.Load(true);

            Assert.Equal(VersionCheckerLoadState.Loaded, vm.State);
            Assert.Equal(new[] { "999.0", "999.1" }, vm.Items.Select(x => x.Version));
            var release = vm.Items[0];
            Assert.True(release.IsNewer);
            Assert.False(release.IsTesting);
            Assert.Equal("http://localhost/new.exe", release.DownloadLink);
            Assert.Equal("http://localhost/info", release.InfoLink);
            Assert.True(vm.Items[1].IsTesting);
            Assert.Null(vm.Ip2LocVers);
        }

        [Fact]
        public void AutomaticCheck_LeavesOutIgnoredVersions_AndDoesNotRunWhenDisabled()
        {
            // Ignoring 999.0 hides it from Load(false), which leaves only 999.1.
            _settings.IgnoredVersion = "999.0";

            var vm = VersionCheckerLoader.Load(false);
            Assert.Equal("999.1", vm.Items.Single().Version);
            // With every newer version ignored, the check at start opens nothing.
            _settings.IgnoredTestingVersion = "999.1";
            Assert.False(VersionCheckerLoader.Load(false).HasNewVersion);

            // When the checker is disabled, only Load(false) reports Disabled; Load(true) still
            // loads the list.
            _settings.IsEnabled = false;
            Assert.Equal(VersionCheckerLoadState.Disabled, VersionCheckerLoader.Load(false).State);
            Assert.Equal(VersionCheckerLoadState.Loaded, VersionCheckerLoader.Load(true).State);
        }

        [Fact]
        public void OptionsPage_StoresTheEditedSettingsOnSave()
        {
            // The page's edits must not reach the settings before Save. CheckForProduct, which the
            // page leaves alone, keeps its value.
            var page = OptionsTests.CreatePage("OptionsClientVersionCheckerVM");
            OptionsTests.Set(page, "IgnoredVersion", "5.0");
            OptionsTests.Set(page, "IncludeTestingVersions", false);
            Assert.Null(_settings.IgnoredVersion);

            page.Save();

            Assert.Equal("5.0", _settings.IgnoredVersion);
            Assert.False(_settings.IncludeTestingVersions);
            Assert.True(_settings.CheckForProduct);
        }
    }
}
