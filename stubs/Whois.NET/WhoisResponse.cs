// Stand-in for Whois.NET, which can't be had here; written from its callers. The answer of a
// WHOIS server.
namespace Whois.NET
{
    public class WhoisResponse
    {
        public WhoisResponse(string raw, string organizationName)
        {
            Raw = raw;
            OrganizationName = organizationName;
        }

        /// <summary>
        /// The text the server sent back, as it came.
        /// </summary>
        public string Raw { get; }

        /// <summary>
        /// The value of the first organization line of Raw ("OrgName:", "org-name:",
        /// "Organization:" ...); null when there is none.
        /// </summary>
        public string OrganizationName { get; }
    }
}
