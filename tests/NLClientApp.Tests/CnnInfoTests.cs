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
    }
}
