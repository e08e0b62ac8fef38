/*
 * Stores the remote-connection settings: a list of saved hosts, each with a host name, user name
 * and port. The shared instance is loaded lazily from the application settings under the key
 * "RemoteConnectSettings". If nothing is stored there, a new instance is created and stored. In
 * both cases Hosts is made non-null before the instance is returned.
 */
using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;

namespace NLClientApp.RemoteConnect
{
    [Serializable]
    public class HostSettings
    {
        public string HostName;
        public string UserName;
        public ushort Port;
    }

    [Serializable]
    class RemoteConnectSettings
    {
        #region Default
        static RemoteConnectSettings _default;
        public static RemoteConnectSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<RemoteConnectSettings>("RemoteConnectSettings", null);
                    if (_default == null)
                    {
                        _default = new RemoteConnectSettings();
                        // Registering the new instance means later changes to its Hosts list go
                        // into the same object the settings hold.
                        NLSettings.Default.SetValue("RemoteConnectSettings", Default);
                    }

                    if (Default.Hosts == null)
                        Default.Hosts = new List<HostSettings>();
                }

                return _default;
            }
        }
        #endregion


        public List<HostSettings> Hosts { get; set; }

    }
}
