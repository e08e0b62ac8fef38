using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Firewall requests for loopback connections of this test reach the FwrManager of the
    /// active client. No licence is set: the firewall and its default actions are set as the
    /// options page sets them. Storing a firewall rule makes the client build a FwRuleVM in its
    /// RuleAdded, which this host can't load (WindowsBase): that throws after the rule is stored,
    /// so when answering, the answer to the service and the removal from the list that follow
    /// are not reached here.
    /// </summary>
    public class FwrManagerTests : IDisposable
    {
        readonly NLClientVM _client;
        readonly FwrManager.FwrManager _manager;
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly TcpClient _tcp = new TcpClient();

        public FwrManagerTests()
        {
            MainVM.Current.ConnectLocally(1, true);
            _client = MainVM.Current.ActiveClient;
            _manager = new FwrManager.FwrManager();
            _client.Model.IsFwEnabled = true;
        }

        public void Dispose()
        {
            _tcp.Close();
            _listener.Stop();
            _client.Model.Close();
        }

        FwrVM Connect(Func<FwrVM, bool> match)
        {
            _listener.Start();
            _tcp.Connect(IPAddress.Loopback, ((IPEndPoint)_listener.LocalEndpoint).Port);
            FwrVM fwr = null;
            Assert.True(SpinWait.SpinUntil(() => (fwr = _manager.Requests.ToArray().FirstOrDefault(match)) != null, 10000));
            return fwr;
        }

        void Answer(FwrVM fwr, FwAction action)
        {
            TestHost.IgnoringWindowsBase(() => _manager.Answer(fwr, action));
        }

        [Fact]
        public void AnAskedConnection_IsListed_AndDenyWithARuleForTheApp_AddsTheFwRule()
        {
            // The default actions allow; an Ask rule of all traffic asks.
            TestHost.IgnoringWindowsBase(() => _client.Model.AddRule(_client.Model.Filters.Single(x => x.Name == "Any").Id, new FwRule(RuleDir.Out, FwAction.Ask)));
            var fwr = Connect(x => x.LocalPort == ((IPEndPoint)_tcp.Client.LocalEndPoint).Port);
            Assert.Single(_manager.Requests.ToArray(), x => x.ProcessId == Environment.ProcessId);

            fwr.CreateRule = true;
            Answer(fwr, FwAction.Deny);

            var flt = _client.GetOrCreateAppFilter(new AppId(fwr.AppPath));
            var rule = Assert.IsType<FwRule>(Assert.Single(_client.Model.GetRules(flt.Model.Id)));
            Assert.Equal(FwAction.Deny, rule.Action);
            Assert.Equal(RuleDir.Out, rule.Dir);
        }

        /// <summary>
        /// The accepted side of the connection is incoming: its rule is narrowed to the local
        /// port on a filter of its own, and the app's stored filter keeps matching the whole app.
        /// </summary>
        [Fact]
        public void ARuleNarrowedToThePort_GetsAFilterOfItsOwn()
        {
            _client.Model.SetDefaultFwAction(FwAction.Ask, FwAction.Allow);
            var fwr = Connect(x => x.ConnectionType == ConnectionType.Incoming && x.RemotePort == ((IPEndPoint)_tcp.Client.LocalEndPoint).Port);
            var appFlt = _client.Model.AddFilter(_client.CreateAppFilter(new AppId(fwr.AppPath)).Model);

            fwr.CreateRule = true;
            fwr.CreateForPort = true;
            Answer(fwr, FwAction.Allow);

            Assert.Empty(_client.Model.GetRules(appFlt.Id));
            Assert.Single(_client.Model.Filters.Single(x => x.Id == appFlt.Id).Functions);
            var flt = _client.Model.Filters.Single(x => x.Functions.OfType<FFLocalPortInRange>().Any());
            Assert.Equal(fwr.LocalPort, flt.Functions.OfType<FFLocalPortInRange>().Single().Values.Single().Start);
            Assert.Contains(flt.Functions, x => x is FFAppIdEqual);
            var rule = Assert.IsType<FwRule>(Assert.Single(_client.Model.GetRules(flt.Id)));
            Assert.Equal(FwAction.Allow, rule.Action);
            Assert.Equal(RuleDir.In, rule.Dir);
        }
    }
}
