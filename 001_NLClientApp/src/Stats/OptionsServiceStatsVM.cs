/*
 * Exposes a client's statistics settings to the options page. The constructor registers each model
 * value with RegisterValue, passing its current value and a lambda that writes back to the client
 * model. With a null client nothing is registered: getters return false, 0 or an empty string and
 * setters do nothing. The size-notification value packs two settings into one signed int, its sign
 * being the on/off switch and its magnitude the size limit.
 */
using System;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using System.ComponentModel;

namespace NLClientApp.Stats
{
    class OptionsServiceStatsVM : OptionsPageVM
    {
        OptionsValue<bool> _saveInet;
        OptionsValue<bool> _saveLocal;
        OptionsValue<bool> _saveLoopback;
        OptionsValue<string> _location;
        OptionsValue<int> _updateTime;
        OptionsValue<int> _statsDbSizeNotif;
        
        public NLClientVM Client
        {
            get; protected set;
        }
        public bool IsStatsSupported
        {
            get;
            set;
        }

        public OptionsServiceStatsVM(NLClientVM client)
        {
            Client = client;
            if (Client != null)
            {
                // Computed once here from the license; stays false when there is no client.
                IsStatsSupported = client.License.Model.SupporetedFeatures.IsSupported(ProductFeatures.Statistics);

                _saveInet = RegisterValue(Client.Model.StatsSaveInternet, x => Client.Model.StatsSaveInternet = x);
                _saveLocal = RegisterValue(Client.Model.StatsSaveLocal, x => Client.Model.StatsSaveLocal = x);
                _saveLoopback = RegisterValue(Client.Model.StatsSaveLoopback, x => Client.Model.StatsSaveLoopback = x);
                _location = RegisterValue(Client.Model.StatsFolderName, x => Client.Model.StatsFolderName = x);
                _updateTime = RegisterValue(Client.Model.StatsUpdateTime, x => Client.Model.StatsUpdateTime = x);
                _statsDbSizeNotif = RegisterValue(Client.Model.StatsDbSizeNotif, x => Client.Model.StatsDbSizeNotif = x);
            }
        }
        public int UpdateTime
        {
            get { return _updateTime != null ? _updateTime.Value : 0; }
            set { if (_updateTime != null) _updateTime.Value = value;  }
        }
        public string Location
        {
            get { return _location != null ? _location.Value : ""; }
            set { if (_location != null) _location.Value = value; }
        }

        public bool StatsDbSizeNotifEnabled
        {
            // Only a positive value counts as enabled, so 0 reads as disabled.
            get { return _statsDbSizeNotif != null ? _statsDbSizeNotif.Value > 0 : false; }
            set
            {
                if (_statsDbSizeNotif != null)
                    _statsDbSizeNotif.Value = Math.Abs(_statsDbSizeNotif.Value) * (value ? 1 : -1);
            }
        }
        public int StatsDbSizeNotifMaxSize
        {
            get { return _statsDbSizeNotif != null ? Math.Abs(_statsDbSizeNotif.Value) : 0; }
            set
            {
                if (_statsDbSizeNotif != null)
                    _statsDbSizeNotif.Value = Math.Abs(value) * (StatsDbSizeNotifEnabled ? 1 : -1);
            }
        }

        public bool SaveInet
        {
            get { return _saveInet != null ? _saveInet.Value : false; }
            set { if (_saveInet != null) _saveInet.Value = value; }
        }
        public bool SaveLocal
        {
            get { return _saveLocal != null ? _saveLocal.Value : false; }
            set { if (_saveLocal != null) _saveLocal.Value = value; }
        }
        public bool SaveLoopback
        {
            get { return _saveLoopback != null ? _saveLoopback.Value : false; }
            set { if (_saveLoopback != null) _saveLoopback.Value = value; }
        }
    }
}
