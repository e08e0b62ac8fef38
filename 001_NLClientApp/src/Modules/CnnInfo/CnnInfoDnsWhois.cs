/*
 * Domain whois entry that reuses the IP whois loader but accepts any non-blank address, not only
 * IP literals.
 */
namespace NLClientApp.Modules.CnnInfo
{
    public class CnnInfoDnsWhois : CnnInfoIpWhois
    {
        public CnnInfoDnsWhois(string address)
            : base(address)
        {
            InfoName = "Domain Whois";
            if (!string.IsNullOrWhiteSpace(address))
            {
                IsAvailable = true;
            }
        }
    }
}
