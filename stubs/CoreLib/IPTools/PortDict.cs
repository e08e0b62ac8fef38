// Stand-in for the maker's CoreLib library (CoreLib.IPTools.PortDict/PortInfo), which can't be
// had here; written from its callers. A small table of well-known ports.
using System.Collections.Generic;

namespace CoreLib.IPTools
{
    public class PortInfo
    {
        public PortInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Short service name, e.g. "http".
        /// </summary>
        public string Name { get; }

        public string Description { get; }
    }

    public static class PortDict
    {
        static readonly Dictionary<ushort, PortInfo> _ports = new Dictionary<ushort, PortInfo>();

        static PortDict()
        {
            Add(20, "ftp-data", "File Transfer Protocol (data)");
            Add(21, "ftp", "File Transfer Protocol (control)");
            Add(22, "ssh", "Secure Shell");
            Add(23, "telnet", "Telnet");
            Add(25, "smtp", "Simple Mail Transfer Protocol");
            Add(53, "domain", "Domain Name System");
            Add(67, "bootps", "DHCP server");
            Add(68, "bootpc", "DHCP client");
            Add(69, "tftp", "Trivial File Transfer Protocol");
            Add(80, "http", "Hypertext Transfer Protocol");
            Add(88, "kerberos", "Kerberos authentication");
            Add(110, "pop3", "Post Office Protocol v3");
            Add(119, "nntp", "Network News Transfer Protocol");
            Add(123, "ntp", "Network Time Protocol");
            Add(135, "epmap", "RPC endpoint mapper");
            Add(137, "netbios-ns", "NetBIOS name service");
            Add(138, "netbios-dgm", "NetBIOS datagram service");
            Add(139, "netbios-ssn", "NetBIOS session service");
            Add(143, "imap", "Internet Message Access Protocol");
            Add(161, "snmp", "Simple Network Management Protocol");
            Add(162, "snmptrap", "SNMP traps");
            Add(389, "ldap", "Lightweight Directory Access Protocol");
            Add(443, "https", "HTTP over TLS");
            Add(445, "microsoft-ds", "SMB over TCP");
            Add(465, "smtps", "SMTP over TLS");
            Add(514, "syslog", "Syslog");
            Add(587, "submission", "Mail submission");
            Add(636, "ldaps", "LDAP over TLS");
            Add(853, "domain-s", "DNS over TLS");
            Add(993, "imaps", "IMAP over TLS");
            Add(995, "pop3s", "POP3 over TLS");
        }

        static void Add(ushort port, string name, string description)
        {
            _ports[port] = new PortInfo(name, description);
        }

        /// <summary>
        /// The entry for a well-known port, or null for a port not in the table.
        /// </summary>
        public static PortInfo GetPortData(ushort port)
        {
            PortInfo info;
            return _ports.TryGetValue(port, out info) ? info : null;
        }
    }
}
