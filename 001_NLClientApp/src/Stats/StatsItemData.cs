/*
 * Holds one row of traffic statistics: byte counts in and out, their share of a total, and the
 * descriptive fields (app, IP, port, user, country, filter, node) that apply to its StatsItemType.
 * Callers add bytes through AddResultValue, which recomputes both percentages against totals
 * passed in on every call. The display properties Name, NameToolTip, Info2, Info2ToolTip and
 * CountryCode switch on Type and read only the fields that case uses, otherwise falling back to an
 * empty string or a fixed label. The two static comparers order rows by download or upload,
 * largest first.
 */
using System;
using System.Net;
using System.Text;
using CoreLib.IPTools;
using NetLimiter.Service;
using NLInfoTools;
using Nager.Country;
using System.IO;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Stats
{
    public class StatsItemData
	{
        /// <summary>
        /// Running byte totals that AddResultValue adds to; the percentages are always computed
        /// from these sums, not from the last increment.
        /// </summary>
        public ulong DataIn { get; set; } = 0;
        public ulong DataOut { get; set; } = 0;

        /// <summary>
        /// Share of the supplied total as a percentage rounded to two decimals, or 0 when that
        /// total was not positive.
        /// </summary>
        public double PercIn { get; set; } = 0;
        public double PercOut { get; set; } = 0;

        /// <summary>
        /// Uses the current culture's number format, so 12.5 shows as "12.5%" or "12,5%" depending
        /// on locale.
        /// </summary>
        public string DataInPercFormatted => PercIn.ToString() + "%";
        public string DataOutPercFormatted => PercOut.ToString() + "%";

        /// <summary>
        /// Decides which of the fields below the display properties read; fields for other types
        /// may stay unset.
        /// </summary>
        public StatsItemType Type { get; set; }

        public AppId AppId { get; set; } = null;
        public string AppName { get; set; }
        public object AppIcon { get; set; }

        public IPAddress Ip { get; set; } = null;
        public string Domain { get; set; }

        public Location IpLocation { get; set; }
        public ICountryInfo CountryInfo { get; set; }

        public PortInfo PortInfo { get; set; }
        public ushort Port { get; set; } = 0;
        public string PortDesc { get; set; }

        public string UserSid { get; set; } = null;
		public string UserName { get; set; }

        public string NodeName { get; set; }

        public Filter Filter { get; set; } = null;   

        

        public string Info2ToolTip
        {
            get
            {
                switch (this.Type)
                {
                    case StatsItemType.App:
                        // App rows must have AppId set, because Path is read without a null check.
                        return AppId.Path;
                    case StatsItemType.Port:
                        return this.PortDesc;
                    case StatsItemType.Ip:
                        if (this.IpLocation != null)
                        {
                            // When town and province match, only the town is shown; otherwise both
                            // go through the localized "InfoTownProvinceListing" format. The
                            // result becomes "Country (town)".
                            string town = this.IpLocation.Town == this.IpLocation.Province ? this.IpLocation.Town : string.Format(LangExtension.GetString("InfoTownProvinceListing"), this.IpLocation.Town, this.IpLocation.Province);
                            return string.Format("{0} ({1})", this.IpLocation.Country, town);
                        }
                        else
                            return "";
                    case StatsItemType.User:
                        return this.UserSid;
                    case StatsItemType.Country:
                        // Prefers the full country record (official name, native name, region),
                        // then the bare country code from the IP location, then an empty string.
                        if (this.CountryInfo != null)
                            return this.CountryInfo.OfficialName + " (" + this.CountryInfo.NativeName + "), " + this.CountryInfo.Region.ToString();
                        else if (this.IpLocation != null)
                            return this.IpLocation.CountryCode;
                        else
                            return "";

                    default:
                        return "unknown";
                        
                }
            }
        }
        public string Info2
        {
            get
            {
                switch (this.Type)
                {
                    case StatsItemType.App:
                        // Shows only the file name of the path, while the tooltip shows the full
                        // path.
                        return Path.GetFileName(AppId.Path);
                    case StatsItemType.Port:
                        return this.PortDesc;
                    case StatsItemType.Ip:
                        if (this.IpLocation != null)
                        {
                            string town = this.IpLocation.Town == this.IpLocation.Province ? this.IpLocation.Town : string.Format(LangExtension.GetString("InfoTownProvinceListing"), this.IpLocation.Town, this.IpLocation.Province);
                            return string.Format("{0} ({1})", this.IpLocation.Country, town);
                        }
                        else
                            return "";
                    case StatsItemType.User:
                        return this.UserSid;
                    case StatsItemType.Country:
                        // Gives the shorter sub-region and region pair; the tooltip carries the
                        // official and native names.
                        if (this.CountryInfo != null)
                            return this.CountryInfo.SubRegion.ToString() + ", " + this.CountryInfo.Region.ToString();
                        else if (this.IpLocation != null)
                            return this.IpLocation.CountryCode;
                        else
                            return "";

                    default:
                        return "unknown";

                }
            }
        }

        public string NameToolTip
        {
            get {
                switch (this.Type)
                {
                    case StatsItemType.App:
                        return AppId.Path;
                    case StatsItemType.Port:
                        return this.PortDesc;
                    case StatsItemType.Ip:
                        // Ip rows must have Ip set, since it is formatted whether or not a domain
                        // is present.
                        if (!String.IsNullOrEmpty(this.Domain))
                            return string.Format("{0}({1})", this.Domain, this.Ip.ToString());                            
                        else
                            return this.Ip.ToString();
                    case StatsItemType.User:
                        return this.UserSid;
                    // Country, AppIp, Filter, Forward and All rows have no tooltip text here and
                    // get "unknown".
                    default:
                        return "unknown";
                        
                }
            }
        }

        public bool IsIpItem { get { return Type == StatsItemType.Ip; } }
        public bool IsAppItem { get { return Type == StatsItemType.App; } }

        /// <summary>
        /// Only Ip rows yield a code; Country rows and all others return an empty string.
        /// </summary>
        public string CountryCode
        {
            get
            {
                switch (this.Type)
                {
                    case StatsItemType.Ip:
                        if (this.IpLocation != null)
                            return this.IpLocation.CountryCode;
                        else
                            return "";
                    default:
                        return "";
                }
            }
        }

        public string Name
        {
            get
            {
                switch (this.Type)
                {
                    case StatsItemType.App:
                        return this.AppName;                        
                    case StatsItemType.Ip:
                        if (!String.IsNullOrEmpty(this.Domain))
                            return this.Domain + " (" + this.Ip.ToString() + ")";
                        else
                            return this.Ip.ToString();
                    case StatsItemType.Port:
                        // Without port metadata the bare number is shown; otherwise the localized
                        // format combines the number and the port name.
                        if (this.PortInfo == null)
                            return Port.ToString();
                        else
                            return string.Format(LangExtension.GetString("CnnHistColFormatPortName"), this.Port, this.PortInfo.Name);
                    case StatsItemType.User:
                        return this.UserName;
                    case StatsItemType.AppIp:
                        // AppIp rows need both AppName and Ip, and join them into one label.
                        return this.AppName + " w/ " + this.Ip.ToString();
                    case StatsItemType.Country:
                        if (this.IpLocation == null)
                            return "Unknown";
                        else
                            return this.IpLocation.Country + " (" + this.IpLocation.CountryCode + ")";
                    case StatsItemType.Filter:
                        // Filter rows must have Filter set before Name is read.
                        return this.Filter.Name;
                    case StatsItemType.Forward:
                        return "Forward traffic";
                    case StatsItemType.All:
                        // The All row is labelled with the node name.
                        return this.NodeName;
                    default:
                        return "unknown";

                }
            }
        }

        /// <summary>
        /// Adds the increments, then divides the new cumulative sums by the given totals. Example:
        /// DataIn 200 plus dataIn 100 gives 300; with totalIn 1200 that is 100*300/1200 = 25.00. A
        /// total of zero or less yields 0 and avoids a division by zero.
        /// </summary>
        public void AddResultValue(ulong dataIn, ulong dataOut, double totalIn, double totalOut)
        {
            this.DataIn += dataIn;
            this.DataOut += dataOut;

            this.PercIn = totalIn > 0 ? Math.Round(100 * (double)this.DataIn / totalIn, 2) : 0;
            this.PercOut = totalOut > 0 ? Math.Round(100 * (double)this.DataOut / totalOut, 2) : 0;
        }        

        /// <summary>
        /// Returns Object's default text, the full type name, not the Name shown in the UI.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Returns -1 when x has more download, so it fits List.Sort as a Comparison and puts the
        /// largest DataIn first. Equal values return 0, and List.Sort is unstable, so tied rows may
        /// swap order.
        /// </summary>
        public static int CompareByDownload(StatsItemData x, StatsItemData y)
        {
            if (x.DataIn == y.DataIn)
                return 0;
            else if (x.DataIn > y.DataIn)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Same descending order as CompareByDownload, keyed on DataOut instead.
        /// </summary>
        public static int CompareByUpload(StatsItemData x, StatsItemData y)
        {
            if (x.DataOut == y.DataOut)
                return 0;
            else if (x.DataOut > y.DataOut)
                return -1;
            else
                return 1;
        }

    }
}
