using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLInfoTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;

namespace NLClientApp.Core.VersionChecker
{
    /// <summary>
    /// Reads the version list from VersionCheckerSettings.VersionListUrl, e.g.
    /// <code>
    /// &lt;versions&gt;
    ///   &lt;version number="5.3.2" build="5320" date="2024-05-01" testing="false"
    ///            info="https://..." download="https://..."&gt;remarks&lt;/version&gt;
    ///   &lt;ip2location version="2024.5" date="2024-05-01" type="LITE DB3" /&gt;
    /// &lt;/versions&gt;
    /// </code>
    /// and compares it with this program's version and with the location database the local
    /// service has installed. Blocks while it downloads, so it runs off the UI thread.
    /// </summary>
    public static class VersionCheckerLoader
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// userRequest is true for a check the user asked for: it runs even when checking is
        /// disabled and lists the latest versions even when they are not newer or were ignored.
        /// An automatic check (false) keeps only newer versions the user did not ignore.
        /// </summary>
        public static VersionCheckerVM Load(bool userRequest)
        {
            var settings = VersionCheckerSettings.Default;
            var vm = new VersionCheckerVM();

            if ((!userRequest && !settings.IsEnabled) || (!settings.CheckForProduct && !settings.CheckForLocDb))
            {
                vm.State = VersionCheckerLoadState.Disabled;
                return vm;
            }

            XElement list = null;
            Exception error = null;
            try
            {
                list = XDocument.Parse(_http.GetStringAsync(settings.VersionListUrl).GetAwaiter().GetResult()).Root;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to load the version list from {0}", settings.VersionListUrl);
                error = ex;
            }

            if (settings.CheckForProduct)
            {
                if (list != null)
                    LoadProduct(vm, list, settings, userRequest);
                else
                    vm.NetLimiterDownloadProgressText = ErrorText(error);
            }

            if (settings.CheckForLocDb)
            {
                LoadIp2Loc(vm, list, error, settings, userRequest);
            }

            if (list != null)
                vm.State = VersionCheckerLoadState.Loaded;

            return vm;
        }

        /// <summary>
        /// Lists the latest release and, when testing versions are included, the latest testing
        /// version if it is newer than that release.
        /// </summary>
        static void LoadProduct(VersionCheckerVM vm, XElement list, VersionCheckerSettings settings, bool userRequest)
        {
            var installed = (Assembly.GetEntryAssembly() ?? typeof(VersionCheckerLoader).Assembly).GetName().Version;

            var versions = new List<Tuple<Version, VersionCheckerItem>>();
            foreach (var el in list.Elements("version"))
            {
                Version number;
                if (!Version.TryParse((string)el.Attribute("number"), out number))
                    continue;

                var item = new VersionCheckerItem
                {
                    Version = number.ToString(),
                    Build = (string)el.Attribute("build"),
                    Date = (string)el.Attribute("date"),
                    Remarks = el.Value.Trim(),
                    IsTesting = string.Equals((string)el.Attribute("testing"), "true", StringComparison.OrdinalIgnoreCase),
                    InfoLink = (string)el.Attribute("info"),
                    DownloadLink = (string)el.Attribute("download"),
                    IsNewer = number > installed,
                };
                versions.Add(Tuple.Create(number, item));
            }

            var release = versions.Where(x => !x.Item2.IsTesting).OrderByDescending(x => x.Item1).FirstOrDefault();
            if (release != null)
                vm.Items.Add(release.Item2);

            if (settings.IncludeTestingVersions)
            {
                var testing = versions.Where(x => x.Item2.IsTesting).OrderByDescending(x => x.Item1).FirstOrDefault();
                if (testing != null && (release == null || testing.Item1 > release.Item1))
                    vm.Items.Add(testing.Item2);
            }

            if (!userRequest)
            {
                vm.Items.RemoveAll(x => !x.IsNewer || x.Version == (x.IsTesting ? settings.IgnoredTestingVersion : settings.IgnoredVersion));
            }
        }

        /// <summary>
        /// The installed database comes from the local service (a remote one installs nothing
        /// here); the offered one from the version list.
        /// </summary>
        static void LoadIp2Loc(VersionCheckerVM vm, XElement list, Exception error, VersionCheckerSettings settings, bool userRequest)
        {
            var client = MainVM.Current.ActiveClient;
            if (client == null || !client.Model.IsLocalhost)
            {
                vm.Ip2LocDbUpdateProgressText = LangExtension.GetString("VersionCheckerNotConnectedLocalError");
                return;
            }

            var vers = new Ip2LocVersions();
            try
            {
                vers.Local = client.Model.GetIp2LocVersion();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read the installed location database version");
                vm.Ip2LocDbUpdateProgressText = ErrorText(ex);
                return;
            }

            var remote = list == null ? null : ParseIp2Loc(list.Element("ip2location"));
            if (remote == null)
            {
                vm.Ip2LocDbErrorOccurred = true;
                vm.Ip2LocDbUpdateProgressText = list == null ? ErrorText(error) : LangExtension.GetString("VersionCheckerLocRemoteVerNOTFound");
            }
            else if (userRequest || remote.Version.ToString() != settings.IgnoredLocDbVersion)
            {
                vers.Remote = new Ip2LocRemoteVersion { Version = remote };
            }

            vm.Ip2LocVers = vers;
        }

        static Ip2LocDbVersion ParseIp2Loc(XElement el)
        {
            Version version;
            if (el == null || !Version.TryParse((string)el.Attribute("version"), out version))
                return null;

            DateTime date;
            DateTime.TryParse((string)el.Attribute("date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

            return new Ip2LocDbVersion { Version = version, BuildDate = date, Type = (string)el.Attribute("type") };
        }

        static string ErrorText(Exception ex)
        {
            return LangExtension.GetString("VersionCheckerError") + ": " + ex.Message;
        }
    }
}
