/*
 * Fetches and holds a whois record for one address, exposing the raw text and the organisation
 * name for binding. The base constructor has already run when this constructor checks the address,
 * so it can set IsAvailable. LoadAsync does nothing when the entry is unavailable or already
 * loaded. Otherwise it sets the loading flag, queries with a fresh cancellation token, and marks
 * the entry loaded only if raw text came back; any failure ends up as the Error text.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Whois.NET;
using static Locktime.Wpf.MarkupExtensions.LangExtension;

namespace NLClientApp.Modules.CnnInfo
{
    public class CnnInfoIpWhois : CnnInfoBase
    {
        WhoisResponse _whois;

        string _raw;
        public string Raw
        {
            get => _raw;
            set => SetProperty(ref _raw, value);
        }

        string _orgName;
        public string OrgName
        {
            get
            {
                return _orgName;
            }
            set
            {
                SetProperty(ref _orgName, value);
            }
        }

        public string Address { get; }

        public CnnInfoIpWhois(string address)
        {
            InfoName = "IP Whois";
            // Only an address that parses as an IP makes the entry available; the address is
            // stored either way.
            if (IPAddress.TryParse(address, out _))
            {
                IsAvailable = true;
            }

            Address = address;
        }

        public async override Task LoadAsync()
        {
            if (!IsAvailable || IsLoaded)
                return;

            try
            {
                IsLoading = true;
                Error = null;

                _whois = await WhoisClient.QueryAsync(Address, null, 43, null, 600, 10, CreateCancellationToken().Token);
                Raw = _whois.Raw;
                // A blank organisation name is stored as null, so views can tell "none" apart from
                // an empty string.
                OrgName = string.IsNullOrWhiteSpace(_whois.OrganizationName) ? null : _whois.OrganizationName;
                // An empty response is turned into an exception so that it takes the same Error
                // path as a failed query, and IsLoaded stays false so a reload can try again.
                if (string.IsNullOrWhiteSpace(Raw))
                {
                    throw new Exception(GetString("InfoNotAvailableMsg"));
                }
                this.IsLoaded = true;
            }
            catch (Exception ex)
            {
                this.Error = ex.Message;
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator never stays on.
                IsLoading = false;
            }
        }
    }
}
