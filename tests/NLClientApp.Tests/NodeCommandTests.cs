using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Rules on process and connection nodes, and forgetting applications, on a client connected
    /// to the service stand-in.
    /// </summary>
    public class NodeCommandTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly NLClientVM _cli;

        public NodeCommandTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _cli = new NLClientVM(_client);
        }

        public void Dispose()
        {
            _client.Close();
        }

        /// <summary>
        /// The limit toggle, the inline editor and the rule editor put a node's rule on the filter
        /// the node makes (CreateNodeFilter) once the service stores it, and the node finds its
        /// rules through the filters it has (HasFilter). The instance node's view model can't load
        /// here (its constructor reads a localized text through WPF), so for it the test calls
        /// what it calls; a RuleVM can't be built here either, so the filter that would hold the
        /// rule is what is checked.
        /// </summary>
        [Fact]
        public void TheFilterMadeForAProcessOrAConnection_IsThatNodesOnly()
        {
            uint pid = (uint)Environment.ProcessId;
            var stored = _client.AddFilter(_cli.CreatePidFilter(pid).Model);
            var flt = _cli.Filters.Single(x => x.Model.Id == stored.Id);

            Assert.True(flt.IsProcessFilter(pid));
            Assert.False(flt.IsProcessFilter(pid + 1));

            var loader = new ActivityLoader(_cli, new ActivityVM());
            var cnn = new NLCnnNodeVM(loader, new ConnectionNode { Id = 100, ConnectionType = ConnectionType.Listen });
            var other = new NLCnnNodeVM(loader, new ConnectionNode { Id = 101, ConnectionType = ConnectionType.Listen });
            stored = _client.AddFilter(cnn.CreateNodeFilter().Model);

            Assert.Equal(stored.Id, cnn.NodeFilters.Single().Model.Id);
            Assert.Empty(other.NodeFilters);
        }

        /// <summary>
        /// What the Applications panel's delete does once confirmed: an app whose process has a
        /// socket open (a node of the service's tree) stays, an unused one goes.
        /// </summary>
        [Fact]
        public void RemoveApps_ForgetsAnUnusedApp_AndKeepsOneALiveNodeUses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                InstanceNode inst = null;
                Assert.True(SpinWait.SpinUntil(() => (inst = _client.Nodes.OfType<InstanceNode>().FirstOrDefault(x => x.ProcessId == Environment.ProcessId)) != null, 10000));
                var used = _cli.GetAppInfo(inst.Parent.AppId);
                var unusedId = new AppId(Path.Combine(Path.GetTempPath(), "unused.exe"));
                _client.UpdateAppInfo(unusedId, new AppInfo(unusedId));
                var unused = _cli.GetAppInfo(unusedId);

                var removed = _cli.RemoveApps(new[] { used, unused });

                Assert.Equal(new[] { unused }, removed);
                Assert.Contains(used, _cli.Apps);
                Assert.DoesNotContain(unused, _cli.Apps);
                Assert.Null(_client.GetAppInfo(unusedId));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
