using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetLimiter.Service;
using NLClientApp.Core.TreeListView;
using NLClientApp.Core.ViewModels;
using Xunit;
using IPAddress = CoreLib.Net.IPAddress;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The activity tree fed as a loader feeds it. The tree's rules run on top and connection
    /// nodes made here: the application node reads the app icon and the instance node a localized
    /// string, both through WPF.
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

        /// <summary>
        /// A loopback connection of this test reaches the program as a connection node whose
        /// application is this process's executable. The application and instance node view
        /// models read an icon and a localized text through WPF, so the node's own view model
        /// stands for them here.
        /// </summary>
        [Fact]
        public void ALoopbackConnection_BelongsToThisProcessAndItsApplication()
        {
            MainVM.Current.ConnectLocally(1, true);
            var client = MainVM.Current.ActiveClient;
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(System.Net.IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                int port = ((IPEndPoint)tcp.Client.LocalEndPoint).Port;
                ConnectionNode cnn = null;
                Assert.True(SpinWait.SpinUntil(() => (cnn = client.Model.Nodes.OfType<ConnectionNode>().FirstOrDefault(x => x.LocalPort == port)) != null, 10000));

                var node = new NLCnnNodeVM(new ActivityLoader(client, _vm), cnn);

                Assert.Equal(Environment.ProcessPath, node.App.AppPath);
            }
            finally
            {
                tcp.Close();
                listener.Stop();
                client.Model.Close();
            }
        }

        /// <summary>
        /// The panel's filter options and its Hidden view, on rows of the service's own nodes: its
        /// top node, its filters' nodes and the three connections of a loopback connection made
        /// here. The loader can't be started in this host (its application and instance node
        /// view models need WPF), so the nodes of the other kinds are made as it makes them and
        /// the connections sit right under the top row.
        /// </summary>
        [Fact]
        public void FilterOptionsAndTheHiddenView_PickTheRowsOfTheServiceNodes()
        {
            MainVM.Current.ConnectLocally(1, true);
            var client = MainVM.Current.ActiveClient;
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                tcp.Connect(System.Net.IPAddress.Loopback, port);
                Assert.True(SpinWait.SpinUntil(() => client.Model.Nodes.OfType<ConnectionNode>()
                    .Count(x => x.LocalPort == port || x.RemotePort == port) == 3, 10000));

                var vm = new ActivityVM();
                var loader = new ActivityLoader(client, vm);
                foreach (var node in client.Model.Nodes)
                {
                    if (node is TopNode top)
                        vm.OnNodeCreated(loader, new NLTopNodeVM(loader, top));
                    else if (node is FilterNode flt)
                        vm.OnNodeCreated(loader, new NLFltNodeVM(loader, flt));
                    else if (node is ConnectionNode cnn)
                        vm.OnNodeCreated(loader, new NLCnnNodeVM(loader, cnn));
                }
                Func<ConnectionType[]> cnnRows = () => vm.Nodes.OfType<CnnActivityNode>().Select(x => x.CnnNode.CnnType).OrderBy(x => x).ToArray();
                Func<string[]> fltRows = () => vm.Nodes.OfType<FltActivityNode>().Select(x => x.Name).OrderBy(x => x).ToArray();

                vm.DataFilter.SearchString.Update(port.ToString());
                vm.DataFilter.CnnType_Listen = true;
                Assert.Equal(new[] { ConnectionType.Listen }, cnnRows());

                vm.DataFilter.CnnType_Listen = false;
                vm.DataFilter.CnnType_Accept = true;
                vm.DataFilter.CnnType_Connect = true;
                Assert.Equal(new[] { ConnectionType.Incoming, ConnectionType.Outgoing }, cnnRows());

                // Online rows are those with connections: the filters' rows have none.
                vm.DataFilter.Clear();
                vm.DataFilter.HasCnns_True = true;
                Assert.Empty(fltRows());
                Assert.Contains(ConnectionType.Listen, cnnRows());

                vm.DataFilter.HasCnns_True = false;
                vm.DataFilter.AppNodeType_Filter = true;
                Assert.Equal(new[] { "Any", "Internet", "Local network" }, fltRows());
                Assert.Empty(cnnRows());

                vm.DataFilter.Clear();
                var internet = vm.Nodes.OfType<FltActivityNode>().Single(x => x.Name == "Internet");
                internet.IsInHidden = true;
                try
                {
                    Assert.Equal(new[] { "Any", "Local network" }, fltRows());

                    vm.VisibilityType = ActivityVisibilityType.Hidden;
                    Assert.Equal(new[] { "Internet" }, fltRows());
                }
                finally
                {
                    internet.IsInHidden = false;
                }
                Assert.Empty(fltRows());
            }
            finally
            {
                tcp.Close();
                listener.Stop();
                client.Model.Close();
            }
        }
    }
}
