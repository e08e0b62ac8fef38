// Stand-in for the maker's NLInfoTools library (NLInfoTools.Ip2Location), which can't be had
// here; written from its callers.
using System;

namespace NLInfoTools
{
    public static class Ip2Location
    {
        /// <summary>
        /// The environment variable that sets where the IP-location database is downloaded from.
        /// </summary>
        const string RemotePathVariable = "NLINFOTOOLS_IP2LOC_URL";

        const string DefaultRemotePath = "https://product.example/downloads/ip2location.db";

        /// <summary>
        /// The URL of the IP-location database download: the setting in RemotePathVariable, else
        /// the default address.
        /// </summary>
        public static string GetDefaultRemotePath()
        {
            var path = Environment.GetEnvironmentVariable(RemotePathVariable);
            return string.IsNullOrWhiteSpace(path) ? DefaultRemotePath : path.Trim();
        }
    }
}
