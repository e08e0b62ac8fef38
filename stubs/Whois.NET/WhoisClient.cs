// Stand-in for Whois.NET, which can't be had here; written from its callers. Sends a WHOIS query
// (RFC 3912: the query and CRLF over TCP, the answer until the server closes) to a server and
// returns its answer; with no server given, it follows the referrals the answers name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Whois.NET
{
    public static class WhoisClient
    {
        private static readonly string[] OrganizationKeys = new string[]
        {
            "OrgName", "org-name", "Organization", "organisation", "owner", "Registrant Organization"
        };

        /// <summary>
        /// The keys of the lines that name the server to ask next ("refer:" and "whois:" of the
        /// referral server, "ReferralServer: whois://…" of a regional registry, a registry's
        /// "Registrar WHOIS Server:").
        /// </summary>
        private static readonly string[] ReferralKeys = new string[]
        {
            "refer", "whois", "ReferralServer", "Registrar WHOIS Server"
        };

        /// <summary>
        /// The most referrals followed from the first answer.
        /// </summary>
        private const int MaxReferrals = 3;

        /// <summary>
        /// The server asked when a caller passes none: by default the public referral server.
        /// </summary>
        public static string DefaultServer { get; set; } = "whois.iana.org";

        /// <summary>
        /// Asks server on port about query. When server is null, DefaultServer is asked and the
        /// referral each answer names is followed, MaxReferrals hops at most; the last answer is
        /// returned. Each attempt may take timeout seconds; a failed attempt is tried again up to
        /// retries times, and the last failure is thrown. The answer is decoded with encoding
        /// (UTF-8 when null).
        /// </summary>
        public static async Task<WhoisResponse> QueryAsync(string query, string server = null, int port = 43,
            Encoding encoding = null, int timeout = 600, int retries = 10, CancellationToken token = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new ArgumentException("The WHOIS query is empty.", nameof(query));

            query = query.Trim();
            bool follow = string.IsNullOrWhiteSpace(server);
            string host = follow ? DefaultServer : server;
            Encoding textEncoding = encoding ?? Encoding.UTF8;
            string raw = await AskAsync(query, host, port, textEncoding, timeout, retries, token);
            for (int hop = 0; follow && hop < MaxReferrals; hop++)
            {
                int nextPort = port;
                string next = FindReferral(raw, ref nextPort);
                if (next == null || (string.Equals(next, host, StringComparison.OrdinalIgnoreCase) && nextPort == port))
                    break;

                host = next;
                port = nextPort;
                raw = await AskAsync(query, host, port, textEncoding, timeout, retries, token);
            }
            return new WhoisResponse(raw, FindOrganizationName(raw));
        }

        private static async Task<string> AskAsync(string query, string host, int port, Encoding textEncoding, int timeout, int retries, CancellationToken token)
        {
            int attempt = 0;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    return await QueryOnceAsync(query, host, port, textEncoding, timeout, token);
                }
                catch (Exception ex) when ((ex is SocketException || ex is IOException || ex is TimeoutException) && attempt < retries)
                {
                    attempt++;
                }
            }
        }

        private static async Task<string> QueryOnceAsync(string query, string host, int port, Encoding encoding, int timeout, CancellationToken token)
        {
            using (CancellationTokenSource attemptToken = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (TcpClient client = new TcpClient())
            {
                if (timeout > 0)
                    attemptToken.CancelAfter(TimeSpan.FromSeconds(timeout));

                try
                {
                    await client.ConnectAsync(host, port, attemptToken.Token);
                    NetworkStream stream = client.GetStream();
                    byte[] request = encoding.GetBytes(query + "\r\n");
                    await stream.WriteAsync(request, 0, request.Length, attemptToken.Token);

                    MemoryStream answer = new MemoryStream();
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, attemptToken.Token)) > 0)
                        answer.Write(buffer, 0, read);

                    return encoding.GetString(answer.ToArray());
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    throw new TimeoutException("The WHOIS server " + host + ":" + port + " did not answer within " + timeout + " seconds.");
                }
            }
        }

        /// <summary>
        /// The server the first referral line of raw names (a "whois://" address may carry a port,
        /// which then replaces port); null when there is none. Other schemes (rwhois://, http://)
        /// name no WHOIS server and are passed over.
        /// </summary>
        private static string FindReferral(string raw, ref int port)
        {
            foreach (var field in Fields(raw))
            {
                if (Array.FindIndex(ReferralKeys, k => string.Equals(k, field.Key, StringComparison.OrdinalIgnoreCase)) < 0)
                    continue;

                string value = field.Value;
                if (value.StartsWith("whois://", StringComparison.OrdinalIgnoreCase))
                    value = value.Substring("whois://".Length).TrimEnd('/');
                else if (value.Contains("://"))
                    continue;

                int portColon = value.LastIndexOf(':');
                if (portColon > 0 && portColon == value.IndexOf(':') && int.TryParse(value.Substring(portColon + 1), out int valuePort))
                {
                    port = valuePort;
                    value = value.Substring(0, portColon);
                }
                if (value.Length > 0)
                    return value;
            }
            return null;
        }

        /// <summary>
        /// The value of the first "key: value" line whose key names an organization.
        /// </summary>
        private static string FindOrganizationName(string raw)
        {
            foreach (var field in Fields(raw))
            {
                foreach (string organizationKey in OrganizationKeys)
                {
                    if (string.Equals(field.Key, organizationKey, StringComparison.OrdinalIgnoreCase))
                        return field.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The trimmed key and value of each "key: value" line of raw that has both.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> Fields(string raw)
        {
            foreach (string line in raw.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;

                string value = line.Substring(colon + 1).Trim();
                if (value.Length > 0)
                    yield return new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), value);
            }
        }
    }
}
