using NLClientApp.Modules.CnnInfo;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Whois.NET;
using Xunit;

namespace NLClientApp.Tests
{
    public class CnnInfoTests
    {
        static Task AnswerOnce(TcpListener listener, string answer)
        {
            return Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    // Reading the line takes in the query the client sends with CRLF before any
                    // answer goes back.
                    await new StreamReader(stream).ReadLineAsync();
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
            });
        }

        /// <summary>
        /// The code always asks port 43 (binding it needs root). The default server (the setting
        /// WhoisClient.DefaultServer, pointed at this machine) refers to a second listener on
        /// another loopback address; the item shows the second one's answer.
        /// </summary>
        [Fact]
        public async Task AddedAddress_FollowsTheReferralToTheOwnersServer()
        {
            var first = new TcpListener(IPAddress.Loopback, 43);
            var second = new TcpListener(IPAddress.Parse("127.0.0.2"), 43);
            first.Start();
            second.Start();
            string oldServer = WhoisClient.DefaultServer;
            WhoisClient.DefaultServer = "127.0.0.1";
            var vm = new CnnInfoVM();
            try
            {
                AnswerOnce(first, "% referral\r\nrefer:        127.0.0.2\r\n\r\ninetnum: 198.0.0.0 - 198.255.255.255\r\norganisation: Registry\r\n");
                AnswerOnce(second, "NetRange: 198.51.100.0 - 198.51.100.255\r\nOrgName: Owner Org\r\n");

                var item = vm.Add("198.51.100.9");
                // Polls at most 100 times 50 ms, about five seconds.
                for (int i = 0; i < 100 && item.IpWhois.IsLoading; i++)
                    await Task.Delay(50);

                Assert.True(item.IpWhois.IsLoaded, item.IpWhois.Error);
                // The raw text starts with the second server's answer, so the referral was
                // followed and its answer is the one kept.
                Assert.StartsWith("NetRange: 198.51.100.0", item.IpWhois.Raw);
            }
            finally
            {
                vm.Dispose();
                WhoisClient.DefaultServer = oldServer;
                first.Stop();
                second.Stop();
            }
        }
    }
}
