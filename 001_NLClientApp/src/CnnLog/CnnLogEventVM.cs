/*
 * Wraps one connection log event from the service in a view-model that turns its raw fields into
 * display text: time, addresses, localized action and type labels, duration and location. App,
 * filter and rule details are looked up in the collections of MainVM.Current.ActiveClient and
 * cached, so results depend on whether a client is active when they are first read. The public
 * flags are plain fields set by other code; IsDisplayDate changes what Time returns. The small
 * classes at the end each pair a display name with a value: an ActionFilter, a TypeFilter, a
 * number or ByteUnits.
 */
using System;
using System.Linq;
using System.Text;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.CnnLog
{
    public class CnnLogEventVM
    {
        private NetLimiter.Service.CnnLogEvent _model;
        private NLClientApp.Core.ViewModels.AppVM _app;
        private NLClientApp.Core.ViewModels.FilterVM _filter;

        public bool IsClosedFromDB = false;
        public bool DnsQueryInProgress = false;
        public bool DnsQueryFinished = false;
        public bool IsDisplayDate = false;
        
        public CnnLogEventVM(NetLimiter.Service.CnnLogEvent model)
        {
            _model = model;
        }

        public NetLimiter.Service.CnnLogEvent Model
        {
            get { return _model; }
        }

        public NLClientApp.Core.ViewModels.AppVM AppInfo
        {
            get
            {
                // Only a found app is cached. If there is no active client or no app matches, the
                // lookup runs again on every read.
                if (_app != null) return _app;
                var client = MainVM.Current.ActiveClient;
                // Matches on the whole appId with Equals, not only on its path.
                if (client != null) _app = client.Apps.FirstOrDefault(x => x.AppId.Equals(this._model.appId));
                return _app;
            }
        }

        /// <summary>
        /// Set once a lookup has run with an active client, so a filter that is not found stays
        /// null from then on. Reads made while no client is active leave it false, so the lookup is
        /// tried again later.
        /// </summary>
        private bool _filterInfoChecked;
        public NLClientApp.Core.ViewModels.FilterVM FilterInfo
        {
            get
            {
                if (_filter != null) return _filter;
                if (!this._filterInfoChecked && MainVM.Current.ActiveClient != null)
                {
                    // The numeric InternalId is used when it is non-zero. The filterGuid string is
                    // used only when the id is 0.
                    if (this._model.filterId != 0)
                    {
                        _filter = MainVM.Current.ActiveClient.Filters.FirstOrDefault(x => x.Model.InternalId == this._model.filterId);
                    }
                    else if (!string.IsNullOrEmpty(this._model.filterGuid))
                    {
                        _filter = MainVM.Current.ActiveClient.Filters.FirstOrDefault(x => x.Model.Id == this._model.filterGuid);
                    }
                    this._filterInfoChecked = true;
                }

                return _filter;
            }
        }

        public string Time
        {
            get
            {
                // Converts to local time. The "ff" part gives hundredths of a second, for example
                // "14:03:07.25". When IsDisplayDate is set, the short date and a space come first.
                return ((IsDisplayDate) ? _model.startTime.ToLocalTime().ToShortDateString() + " " : "") + _model.startTime.ToLocalTime().ToString("HH:mm:ss.ff");
            }
        }

        string _remoteHostname;
        public string AppName
        {
            get
            {
                // If no app is found, the raw path is shown. Store apps and non-service apps show
                // Name. Services show FileNameOrSvcName.
                return AppInfo == null ? _model.appId.Path :
                    AppInfo.IsStoreApp ? AppInfo.Name :
                    !AppInfo.IsService ? AppInfo.Name :
                    AppInfo.FileNameOrSvcName;
            }
        }
        public object AppIcon
        {
            get
            {
                return AppInfo != null ? AppInfo.Icon : null;
            }
        }

        public string AppPathTT
        {
            get
            {
                return _model.appId.Path;
            }
        }

        public string RemoteAddress
        {
            get
            {
                // A null rAddr still yields the port after the colon, for example ":443".
                return (_model.rAddr?.ToString()) + ":" + _model.rPort;
            }
        }

        public string LocalAddress
        {
            get
            {
                return (_model.lAddr?.ToString()) + ":" + _model.lPort;
            }
        }


        public ulong DataIn
        {
            get
            {
                return _model.dataIn;
            }
        }
        public ulong DataOut
        {
            get
            {
                return _model.dataOut;
            }
        }

        public string RemoteHostname
        {
            get
            {
                // A value set through the setter overrides the model's rAddrName. Setting it back
                // to null brings the model value back.
                if (_remoteHostname == null) return Model.rAddrName;
                else return _remoteHostname;
            }
            set
            {
                this._remoteHostname = value;
            }
        }

        public string FwAction
        {
            get { return _model.fwAction.ToString(); }
        }

        public string FwActionFormatted
        {
            get
            {
                // Block and Drop both show as blocked, and Allow and Pass both show as allowed.
                // Any other action gives an empty string.
                switch (this.Model.fwAction)
                {
                    case NetLimiter.Service.FwAction.Block:
                    case NetLimiter.Service.FwAction.Drop:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogActionBlocked");
                    case NetLimiter.Service.FwAction.Allow:
                    case NetLimiter.Service.FwAction.Pass:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogActionAllowed");
                    default:
                        return "";
                }
            }
        }

        bool _ruleIdChecked;
        public uint RuleId
        {
            get
            {
                // When the model carries no numeric rule id, the rule is found by ruleGuid and its
                // InternalId is written back into the shared model. The flag is set before the
                // lookup, so a miss, or having no active client at that moment, is never retried.
                if (this._model.ruleId== 0 && !_ruleIdChecked)
                {
                    _ruleIdChecked = true;
                    if (!string.IsNullOrEmpty(this._model.ruleGuid) && MainVM.Current.ActiveClient != null)
                    {
                        var rule = MainVM.Current.ActiveClient.Rules.FirstOrDefault(x => x.Model.Id == this._model.ruleGuid);
                        if (rule != null) this._model.ruleId = rule.Model.InternalId;
                    }
                }
                return this._model.ruleId;                
            }
        }

        public string FilterName
        {
            get
            {
                // Null while FilterInfo cannot be resolved.
                if (FilterInfo == null) return null;
                return FilterInfo.FullName;
            }
        }

        public string Type
        {
            get
            {
                return _model.type.ToString();
            }
        }

        public string TypeFormatted
        {
            get
            {
                // Unknown types give null here, not the empty string that FwActionFormatted
                // returns.
                switch (this.Model.type)
                {
                    case NetLimiter.Service.CnnEventType.Cnn:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogTypeCnn");
                    case NetLimiter.Service.CnnEventType.Accept:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogTypeAccept");
                    case NetLimiter.Service.CnnEventType.Closed:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogTypeClosed");
                    case NetLimiter.Service.CnnEventType.Listen:
                        return NLClientApp.Core.MarkupExtensions.LangExtension.GetString("CnnLogTypeListen");
                    default:
                        return null;
                }
            }
        }

        public string DurationTime
        {
            get
            {
                    // Seconds from startTime to endTime with two decimals. For example, 1.5
                    // seconds becomes "1.50s".
                    return String.Format("{0:0.00}", (this.Model.endTime - this.Model.startTime).TotalSeconds) +"s";
            }
        }

        public string Country
        {
            get
            {
                // The value "-" is treated as "no location", and null is returned.
                if (_model.remLocation == null) return null;
                if (_model.remLocation.Country == "-") return null;

                // When Town equals Province, only the town is used. Otherwise both go into the
                // localized listing format.
                string townProvince =  _model.remLocation.Town == _model.remLocation.Province ? _model.remLocation.Town : string.Format(NLClientApp.Core.MarkupExtensions.LangExtension.GetString("InfoTownProvinceListing"),
                     _model.remLocation.Town, _model.remLocation.Province);

                // This gives the country alone when the combined town text is "-", for example
                // when Town and Province are both "-". Otherwise the result is "Country (Town)",
                // and the province does not appear in the returned text.
                if (townProvince == "-") return _model.remLocation.Country;

                return string.Format("{0} ({1})", _model.remLocation.Country, _model.remLocation.Town);
            }
        }

        public string CountryCode
        {
            get
            {
                // Returns an empty string rather than null when there is no location, unlike
                // Country.
                if (_model.remLocation == null) return "";

                return _model.remLocation.CountryCode;
            }
        }

    }

    public class CnnLogActionFilterVM
    {
        public string Name { get; set; }
        public ActionFilter Action { get; set; }
    }

    public class CnnLogTypeFilterVM
    {
        public string Name { get; set; }
        public TypeFilter Type { get; set; }
    }

    public class CnnLogDataValueFilterVM
    {
        /// <summary>
        /// Shows the number itself as the display name.
        /// </summary>
        public string Name { get { return this.Value.ToString(); } }
        public UInt16 Value { get; set; }
    }

    public class CnnLogDataUnitsFilterVM
    {
        /// <summary>
        /// Both Name and ByteSize are computed from Units through the markup converters on each
        /// read, so changing Units changes both.
        /// </summary>
        public string Name { get { return NLClientApp.Core.MarkupExtensions.ByteUnitsToStringConverter.Convert(this.Units); } }
        public ByteUnits  Units { get; set; }
        public double ByteSize { get { return NLClientApp.Core.MarkupExtensions.ByteValueConverter.GetUnitSize(this.Units); } }
    }

}
