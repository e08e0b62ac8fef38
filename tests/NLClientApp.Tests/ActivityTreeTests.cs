using System;
using System.Linq;
using NetLimiter.Service;
using NLClientApp.Core.TreeListView;
using NLClientApp.Core.ViewModels;
using Xunit;
using IPAddress = CoreLib.Net.IPAddress;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The activity tree fed as a loader feeds it, with node view models built on a client of the
    /// service stand-in. Only top and connection nodes: the application node reads the app icon
    /// and the instance node a localized string, both through WPF.
    /// </summary>
    public class ActivityTreeTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly ActivityVM _vm = new ActivityVM();
        readonly ActivityLoader _loader;
        readonly TopNode _top = new TopNode { Id = 1 };

        public ActivityTreeTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _loader = new ActivityLoader(new NLClientVM(_client), _vm);
            _vm.OnNodeCreated(_loader, new NLTopNodeVM(_loader, _top));
        }

        public void Dispose()
        {
            _client.Close();
        }

        NLCnnNodeVM AddCnn(ulong id, string remote, ushort port, string dnsName = null)
        {
            var cnn = new ConnectionNode
            {
                Id = id,
                ParentId = _top.Id,
                RemoteAddress = IPAddress.Parse(remote),
                RemotePort = port,
                DnsName = dnsName,
                ConnectionType = ConnectionType.Outgoing
            };
            var node = new NLCnnNodeVM(_loader, cnn);
            _vm.OnNodeCreated(_loader, node);
            return node;
        }

        string[] Rows => _vm.Nodes.Cast<ActivityNode>().Select(x => x.Name).ToArray();

        [Fact]
        public void Rows_FollowExpandAndCollapseAll()
        {
            AddCnn(4, "10.0.0.2", 80);
            AddCnn(3, "10.0.0.1", 443);
            var top = _vm.FindNode(_loader, _top.Id);

            Assert.Equal(new[] { "localhost", "10.0.0.1 :443", "10.0.0.2 :80" }, Rows);
            Assert.Equal(ActivityNode.IndentUnitSize, ((ActivityNode)_vm.Nodes[1]).IndentSize);

            top.IsExpanded = false;

            Assert.Equal(new[] { "localhost" }, Rows);

            top.IsExpanded = true;
            _vm.RootNode.CollapseAll();

            Assert.Equal(new[] { "localhost" }, Rows);
            Assert.False(top.IsExpanded);
        }

        [Fact]
        public void Rows_ResortOnARateUpdate_AndDropARemovedNode()
        {
            var fast = AddCnn(3, "10.0.0.1", 443);
            AddCnn(4, "10.0.0.2", 80);
            _vm.CompareType = NLNodeCompareType.RateIn;

            Assert.Equal(new[] { "localhost", "10.0.0.1 :443", "10.0.0.2 :80" }, Rows);

            fast.Model.TransferRate.In = 5000;
            fast.Model.RaiseUpdated(NLNodeChangeFlags.RateIn);

            Assert.Equal(new[] { "localhost", "10.0.0.2 :80", "10.0.0.1 :443" }, Rows);

            _vm.OnNodeRemoved(_loader, fast);

            Assert.Equal(new[] { "localhost", "10.0.0.2 :80" }, Rows);
            Assert.Null(_vm.FindNode(_loader, 3));
        }

        [Fact]
        public void Search_ShowsMatchesWithTheirParents_AndAFalseCriterionHidesThem()
        {
            AddCnn(3, "10.0.0.1", 443, "www.example.com");
            AddCnn(4, "10.0.0.2", 80);

            _vm.DataFilter.SearchString.Update("example");
            _vm.DataFilter.OnSearchStringChanged();

            Assert.Equal(new[] { "localhost", "www.example.com :443" }, Rows);

            // The connection is outgoing, so "only listen" rejects it.
            _vm.DataFilter.CnnType_Listen = true;

            Assert.Empty(Rows);

            _vm.DataFilter.Clear();

            Assert.Equal(new[] { "localhost", "10.0.0.2 :80", "www.example.com :443" }, Rows);
        }
    }
}
