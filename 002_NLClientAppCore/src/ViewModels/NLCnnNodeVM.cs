/*
 * Wraps a single connection node for the activity tree, building its display name, icon and
 * endpoint details from the underlying model. The constructor subscribes to the model's `Updated`
 * event. A filter-id change there clears the cached name, and every change is forwarded through
 * `OnUpdated`. Geographic fields are resolved lazily through the active client's Ip2Loc service
 * and cached in `_location`. Name sorting breaks ties between equal addresses by connection id.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using Can = NetLimiter.Service.ConnectionNode;
using Apn = NetLimiter.Service.ApplicationNode;
using Sip = System.Net.IPAddress;
using CoreLib;
using CoreLib.Net;

namespace NLClientApp.Core.ViewModels
{
    public class NLCnnNodeVM : NLNodeVM
    {
        #region Variables

        /// <summary>
        /// Cached display name. It is cleared when the model reports a filter-id change and rebuilt
        /// on the next `Name` read.
        /// </summary>
        string _name;
        /// <summary>
        /// Once a lookup succeeds, the result is reused for the lifetime of this view model.
        /// </summary>
        NLInfoTools.Location _location;
        bool _isIp2LocInstalled;

        #endregion

        #region Properties

        public new ConnectionNode Model { get => (ConnectionNode)_model; }

        #endregion

        /// <summary>
        /// Reads the forward flag from two levels up the node tree. Gives false if any link along
        /// the way is missing.
        /// </summary>
        public bool IsForward => Model?.Parent?.Parent?.IsForward ?? false;

        public NLCnnNodeVM(ActivityLoader item, ConnectionNode model)
            : base(item, model)
        {
            // The subscription is made before `Init` so that updates raised during or after
            // initialisation reach `model_Updated`.
            model.Updated += model_Updated;

            Init();
        }

        /// <summary>
        /// Gets the location of the remote endpoint
        /// </summary>
        private bool GetLocation()
        {
            // A cached location short-circuits everything, including the client and Ip2Loc checks.
            if (_location != null)
                return true;

            if (MainVM.Current.ActiveClient == null)
                return false;

            // While the flag is false, the version query is repeated on every call. Once it is
            // true, it is never re-checked.
            if (!IsIp2LocInstalled)
            {
                var version = MainVM.Current.ActiveClient.Model.GetIp2LocVersion();
                if (version == null)
                {
                    IsIp2LocInstalled = false;
                    return false;
                }
                else
                    IsIp2LocInstalled = true;
            }

            // Only non-loopback remote addresses are sent to the client for lookup.
            if (!RemoteAddress.IsLoopback)
                _location = MainVM.Current.ActiveClient.Model.GetIpLocation(RemoteAddress.ToSystemNetAddress());
            else
                new NLInfoTools.Location();

            return _location != null;
        }

        #region Model Events

        private void model_Updated(object sender, ConnectionNodeEventArgs e)
        {
            // Only a filter-id change invalidates the name. All flags are still passed on to
            // `OnUpdated`.
            if (e.Flags.HasFlag(NLNodeChangeFlags.FilterId))
            {
                _name = null;
                OnPropertyChanged(nameof(Name));
            }

            OnUpdated(e.Flags);
        }

        #endregion

        public string DomainName => Model.DnsName;

        public override string Name
        {
            get
            {
                if (_name == null)
                {
                    var domainName = !string.IsNullOrEmpty(DomainName) ? DomainName : RemoteAddress?.ToString() ?? "no-ra";

                    switch (Model.ConnectionType)
                    {
                        case ConnectionType.Incoming:
                            _name = LocalPort + "<-" + domainName;
                            break;
                        case ConnectionType.Outgoing:

                            _name = domainName;

                            if (RemotePort != 0)
                                _name += " :" + RemotePort.ToString();
                            break;
                        default:

                            _name = LocalAddress?.ToString() ?? "no-la :" + LocalPort.ToString();

                            break;
                    }
                }

                return _name;
            }
        }

        public override bool HasFilter(FilterVM flt)
        {
            return flt.IsCnnFilter(Model.Id);
        }

        public override FilterVM CreateNodeFilter()
        {
            return Loader.Client.CreateCnnFilter(this);
        }
        
        public object InfoNode => this;
        /// <summary>
        /// Takes the `AppId` from two levels up and resolves it through the client. Gives null when
        /// an ancestor is missing or the value is not an `AppId`.
        /// </summary>
        public AppVM App => Model.Parent?.Parent?.AppId is AppId appId ? Client.GetAppInfo(appId) : null;
        public ConnectionType CnnType => Model.ConnectionType;
        /// <summary>
        /// Maps the numeric protocol to its `ProtocolType` name, for example 6 gives "Tcp".
        /// `Enum.GetName` returns null for a value with no name.
        /// </summary>
        public string ProtoStr => Enum.GetName(typeof(System.Net.Sockets.ProtocolType), Model.Protocol);
        public CoreLib.Net.IPAddress LocalAddress => Model.LocalAddress;
        public CoreLib.Net.IPAddress RemoteAddress => Model.RemoteAddress;
        public ushort LocalPort => Model.LocalPort;
        public ushort RemotePort => Model.RemotePort;
        public bool IsIp2LocInstalled
        {
            get => _isIp2LocInstalled;
            // Raises `PropertyChanged` on every assignment, even when the value does not change.
            set
            {
                _isIp2LocInstalled = value;
                OnPropertyChanged(nameof(IsIp2LocInstalled));
            }
        }
        /// <summary>
        /// Each read goes through `GetLocation`, and "Unknown" is shown whenever no location can be
        /// obtained.
        /// </summary>
        public string CountryCode => GetLocation() ? _location.CountryCode : "Unknown";
        public string Country => GetLocation() ? _location.Country : "Unknown";
        /// <summary>
        /// Shows only the town when it equals the province, otherwise "Town, Province".
        /// </summary>
        public string Town => GetLocation() ? _location.Town == _location.Province ? _location.Town : _location.Town + ", " + _location.Province : "Unknown";

        public override object Icon
        {
            get
            {
                // Listening connections have their own icon; any other connection type gets null.
                switch (CnnType)
                {
                    case ConnectionType.Incoming:
                        return Icons.CnnNodeInIcon;
                    case ConnectionType.Outgoing:
                        return Icons.CnnNodeOutIcon;
                    case ConnectionType.Listening:
                        return Icons.CnnNodeListenIcon;
                }
                return null;
            }
        }

        /// <summary>
        /// In a Name sort, two connections whose addresses compare equal (remote address, else
        /// local) are ordered by model id. This gives a deterministic order. Every other case
        /// defers to the base comparison.
        /// </summary>
        protected override int CompareTo(NLNodeVM other, NLNodeCompareContext compareContext)
        {
            switch (compareContext.CompareType)
            {
                case NLNodeCompareType.Name:
                    if (other is NLCnnNodeVM oother
                        && (RemoteAddress ?? LocalAddress) is CoreLib.Net.IPAddress left
                        && (oother.RemoteAddress ?? oother.LocalAddress) is CoreLib.Net.IPAddress right
                        && left.CompareTo(right) == 0)
                    {
                        return Model.Id.CompareTo(oother.Model.Id);
                    }
                    break;
                default:
                    break;
            }

            return base.CompareTo(other, compareContext);
        }
    }
}
