/*
 * Gathers the whois lookups for one remote address and/or domain name. Each constructor sets the
 * title texts and adds an IP whois entry first, then a DNS whois entry, and selects the first
 * entry, which starts its asynchronous load. Cancel stops every entry, and Equals compares address
 * and domain so that the list in CnnInfoVM can skip duplicates.
 */
using Locktime.Wpf;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NLClientApp.Modules.CnnInfo
{
    public class CnnInfoItemVM : ViewModel
    {        
        private CnnInfoBase _selectedInfo;

        public IReadOnlyList<CnnInfoBase> Infos => _infos.AsReadOnly();
        private List<CnnInfoBase> _infos = new List<CnnInfoBase>();

        public CnnInfoBase SelectedInfo
        {
            get => _selectedInfo;
            set
            {
                // A load starts only when SetProperty reports a change, so selecting the same
                // entry again does not reload it.
                if (SetProperty(ref _selectedInfo, value))
                {
                    value?.LoadAsync();
                }
            }
        }
     

        public string Address { get; protected set; }
        public string DomainName { get; protected set; }

        public string Title { get; protected set; }
        public string Subtitle { get; protected set; }
        
        public CnnInfoIpWhois IpWhois { get; protected set; }
        public CnnInfoDnsWhois DnsWhois { get; protected set; }

        public CnnInfoItemVM(NLCnnNodeVM cnn)
        {
            if (cnn == null)
            {
                throw new ArgumentNullException(nameof(cnn));
            }

            var addr = cnn.RemoteAddress?.ToString();
            Title = addr;            
            Subtitle = cnn.DomainName;

            // The IP entry is added before the domain entry, so when both exist the IP whois is
            // the one selected first.
            InitAddr(addr);
            InitDomainName(cnn.DomainName);

            if (_infos.Count > 0)
            {
                SelectedInfo = _infos[0];
            }
        }

        public CnnInfoItemVM(string addr, string domainName)
        {
            Title = addr;
            Subtitle = domainName;

            InitAddr(addr);
            InitDomainName(domainName);

            if (_infos.Count > 0)
            {
                SelectedInfo = _infos[0];
            }
        }

        public CnnInfoItemVM(IPAddress addr)
        {
            var strAddr = addr?.ToString();
            Title = strAddr;

            // InitAddr returns true only after adding an entry, so _infos[0] is sure to exist
            // here.
            if (InitAddr(strAddr))
            {
                SelectedInfo = _infos[0];
            }
        }

        public CnnInfoItemVM(string domainName)
        {           
            Title = domainName;

            if (InitDomainName(domainName))
            {
                SelectedInfo = _infos[0];
            }
        }

        private bool InitAddr(string addr)
        {
            if (!string.IsNullOrEmpty(addr))
            {
                Address = addr;

                IpWhois = new CnnInfoIpWhois(addr);
                _infos.Add(IpWhois);

                return true;
            }

            return false;
        }

        private bool InitDomainName(string domainName)
        {
            if (!string.IsNullOrEmpty(domainName))
            {
                DomainName = domainName;

                // The domain whois is queried on the last two labels only, for example
                // "a.b.example.com" becomes "example.com".
                DnsWhois = new CnnInfoDnsWhois(RemoveSubdomains(domainName));
                _infos.Add(DnsWhois);

                return true;
            }

            return false;
        }


        public void Cancel()
        {
            foreach (var info in _infos)
            {
                info.Cancel();
            }
        }

        /// <summary>
        /// Both comparisons ignore case, and two null strings compare as equal, so items without a
        /// domain name match on their address alone.
        /// </summary>
        public bool Equals(CnnInfoItemVM other)
        {
            if(other == null)
            {
                return false;
            }

            if(string.Compare(Address, other.Address, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }

            if(string.Compare(DomainName, other.DomainName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        private string RemoveSubdomains(string domain)
        {
            if (domain == null)
            {
                return null;
            }

            var parts = domain.Split('.').ToArray();

            // Names with two parts or fewer are returned as they are; with four parts, Skip(2)
            // keeps the last two.
            return parts.Length > 2 ? string.Join(".", parts.Skip(parts.Length - 2)) : domain;
        }
    }

}
