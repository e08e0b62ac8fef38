// Stand-in for the maker's NLInterop library (NLInterop.AppIdHelper), which can't be had here;
// written from its callers.
using System;
using System.Security.Principal;

namespace NLInterop
{
    public static class AppIdHelper
    {
        const string ServiceDomain = "NT SERVICE\\";

        /// <summary>
        /// The service name of a service SID (S-1-5-80-...), looked up in the system's accounts;
        /// null when the SID is no service SID or cannot be looked up (as on systems other than
        /// Windows).
        /// </summary>
        public static string GetSvcNameFromSid(byte[] sidBytes)
        {
            if (sidBytes == null || !OperatingSystem.IsWindows())
                return null;

            try
            {
                var sid = new SecurityIdentifier(sidBytes, 0);
                var account = sid.Translate(typeof(NTAccount)).Value;
                if (account.StartsWith(ServiceDomain, StringComparison.OrdinalIgnoreCase))
                    return account.Substring(ServiceDomain.Length);
            }
            catch (Exception)
            {
                // An unknown or malformed SID has no name.
            }
            return null;
        }
    }
}
