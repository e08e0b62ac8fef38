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
        /// <summary>
        /// The code always asks port 43; the server is WhoisClient.DefaultServer, pointed here at
        /// a listener on this machine (binding port 43 needs root).
        /// </summary>
        [Fact]
        public async Task AddedAddress_GetsTheAnswerOfTheWhoisServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 43);
            listener.Start();
            string oldServer = WhoisClient.DefaultServer;
            WhoisClient.DefaultServer = "127.0.0.1";
            var vm = new CnnInfoVM();
            try
            {
                var serve = Task.Run(async () =>
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        var stream = client.GetStream();
                        string query = await new StreamReader(stream).ReadLineAsync();
                        byte[] answer = Encoding.UTF8.GetBytes("inetnum: " + query + "\r\nOrgName: Example Org\r\n");
                        await stream.WriteAsync(answer, 0, answer.Length);
                    }
                });

                var item = vm.Add("198.51.100.7");
                await serve;
                for (int i = 0; i < 100 && item.IpWhois.IsLoading; i++)
                    await Task.Delay(50);

                Assert.Same(item, vm.SelectedItem);
                Assert.True(item.IpWhois.IsLoaded, item.IpWhois.Error);
                Assert.Equal("Example Org", item.IpWhois.OrgName);
                Assert.StartsWith("inetnum: 198.51.100.7", item.IpWhois.Raw);
            }
            finally
            {
                vm.Dispose();
                WhoisClient.DefaultServer = oldServer;
                listener.Stop();
            }
        }

        static Task AnswerOnce(TcpListener listener, string answer)
        {
            return Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    await new StreamReader(stream).ReadLineAsync();
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
            });
        }

        /// <summary>
        /// The default server (the setting, pointed at this machine) refers to a second listener
        /// on another loopback address; the item shows the second one's answer.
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
                for (int i = 0; i < 100 && item.IpWhois.IsLoading; i++)
                    await Task.Delay(50);

                Assert.True(item.IpWhois.IsLoaded, item.IpWhois.Error);
                Assert.Equal("Owner Org", item.IpWhois.OrgName);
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
