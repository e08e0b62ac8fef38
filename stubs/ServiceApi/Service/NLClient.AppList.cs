// Stand-in for the service client API library (NLClient: the installed services and store apps of
// the app selector), written from its callers in 00*/src. On Windows the lists are read from this
// machine's registry; elsewhere there are none and the lists are empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using NetLimiter.Service.AppList;

namespace NetLimiter.Service
{
    public partial class NLClient
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private const string StoreAppsKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppContainer\Mappings";

        /// <summary>
        /// The Win32 services of this machine (drivers left out): name, display name, image path
        /// and service SID.
        /// </summary>
        public Task<IEnumerable<AppListSvcItem>> GetInstalledServicesAsync()
        {
            CheckOpened();
            if (!OperatingSystem.IsWindows())
                return Task.FromResult<IEnumerable<AppListSvcItem>>(new AppListSvcItem[0]);

            return Task.Run<IEnumerable<AppListSvcItem>>(() =>
            {
                var res = new List<AppListSvcItem>();
                using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
                {
                    if (services == null)
                        return res;
                    foreach (string name in services.GetSubKeyNames())
                    {
                        using (RegistryKey svc = services.OpenSubKey(name))
                        {
                            // Type 0x10 / 0x20: a service with a process of its own or a shared one.
                            var path = svc?.GetValue("ImagePath") as string;
                            if (string.IsNullOrWhiteSpace(path) || !(svc.GetValue("Type") is int type) || (type & 0x30) == 0)
                                continue;
                            res.Add(new AppListSvcItem
                            {
                                Name = name,
                                DisplayName = IndirectString.Translate(svc.GetValue("DisplayName") as string, name),
                                Path = path,
                                Sid = ServiceSid(name)
                            });
                        }
                    }
                }
                return res;
            });
        }

        /// <summary>
        /// The store apps of the current user: app container SID, moniker (package family name)
        /// and display name as registered (possibly an indirect string).
        /// </summary>
        public Task<IEnumerable<AppListStoreItem>> GetInstalledStoreAppsAsync()
        {
            CheckOpened();
            if (!OperatingSystem.IsWindows())
                return Task.FromResult<IEnumerable<AppListStoreItem>>(new AppListStoreItem[0]);

            return Task.Run<IEnumerable<AppListStoreItem>>(() =>
            {
                var res = new List<AppListStoreItem>();
                using (RegistryKey mappings = Registry.CurrentUser.OpenSubKey(StoreAppsKey))
                {
                    if (mappings == null)
                        return res;
                    foreach (string sidText in mappings.GetSubKeyNames())
                    {
                        Sid sid = Sid.FromString(sidText);
                        using (RegistryKey app = mappings.OpenSubKey(sidText))
                        {
                            var moniker = app?.GetValue("Moniker") as string;
                            if (sid == null || string.IsNullOrEmpty(moniker))
                                continue;
                            res.Add(new AppListStoreItem
                            {
                                Sid = sid,
                                Name = moniker,
                                DisplayName = app.GetValue("DisplayName") as string ?? moniker
                            });
                        }
                    }
                }
                return res;
            });
        }

        /// <summary>
        /// The SID Windows gives a service: S-1-5-80- and the SHA-1 of its upper-case name
        /// (UTF-16) as five 32-bit numbers.
        /// </summary>
        private static Sid ServiceSid(string name)
        {
            byte[] hash = SHA1.HashData(Encoding.Unicode.GetBytes(name.ToUpperInvariant()));
            var sb = new StringBuilder("S-1-5-80");
            for (int i = 0; i < 5; i++)
                sb.Append('-').Append(BitConverter.ToUInt32(hash, i * 4).ToString(CultureInfo.InvariantCulture));
            return Sid.FromString(sb.ToString());
        }
    }
}
