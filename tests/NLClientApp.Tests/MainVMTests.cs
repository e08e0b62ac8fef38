using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// MainVM is one per program: the test classes that use it run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NLClientApp.Tests
{
    /// <summary>
    /// MainVM is one per program, so these run in one class, one after another, each on a client
    /// connected to the service stand-in and closed at the end. The stand-in's licence covers no
    /// feature.
    /// </summary>
    public class MainVMTests : IDisposable
    {
        readonly MainVM _main = MainVM.Current;

        public void Dispose()
        {
            foreach (var client in _main.Clients.ToList())
                client.Model.Close();
        }

        [Fact]
        public void ConnectLocally_GivesAnOpenedActiveClient_AndClosingDropsIt()
        {
            var changes = new List<ActiveClientChangedEventArgs>();
            EventHandler<ActiveClientChangedEventArgs> handler = (s, e) => changes.Add(e);
            _main.ActiveClientChanged += handler;
            try
            {
                _main.ConnectLocally(1, true);

                var client = _main.ActiveClient;
                Assert.Equal(NLServiceState.Opened, client.Model.State);
                Assert.Contains(client, _main.Clients);
                Assert.Same(client, changes.Single().NewClient);
                Assert.Contains(client.Filters, x => x.Model.Name == "Any");

                client.Model.Close();

                Assert.Null(_main.ActiveClient);
                Assert.DoesNotContain(client, _main.Clients);
                Assert.Same(client, changes.Last().OldClient);
            }
            finally
            {
                _main.ActiveClientChanged -= handler;
            }
        }

        /// <summary>
        /// Rules are left out: a RuleVM can't be built in this host (its HotKey's Key type lives
        /// in WindowsBase).
        /// </summary>
        [Fact]
        public void FilterChangesInTheService_ReachTheClientsFilters()
        {
            _main.ConnectLocally(1, true);
            var client = _main.ActiveClient;

            var model = client.Model.AddFilter(new Filter(FilterType.Throttle, "Web"));
            var flt = client.Filters.Single(x => x.Model.Id == model.Id);

            model.Name = "Web 2";
            client.Model.UpdateFilter(model);
            Assert.Same(flt, client.Filters.Single(x => x.Model.Id == model.Id));
            Assert.Equal("Web 2", flt.Name);

            client.Model.RemoveFilter(model);
            Assert.DoesNotContain(flt, client.Filters);
        }

        [Fact]
        public void GetOrCreateAppFilter_GivesTheStoredAppFilter_OrANewUnsavedOne()
        {
            _main.ConnectLocally(1, true);
            var client = _main.ActiveClient;
            var appId = new AppId(@"C:\apps\a.exe");

            var created = client.GetOrCreateAppFilter(appId);
            Assert.Equal(0u, created.Model.InternalId);
            Assert.DoesNotContain(created, client.Filters);

            client.Model.AddFilter(created.Model);
            var stored = client.GetOrCreateAppFilter(appId);
            Assert.NotEqual(0u, stored.Model.InternalId);
            Assert.Contains(stored, client.Filters);
        }

        [Fact]
        public void LicenceGatedPanel_IsNotOffered_WhileAnUngatedOneIs()
        {
            _main.ConnectLocally(1, true);
            _main.RegisterPlugin(new PluginRegistration { Id = "TestOpen", Creator = () => "open" });
            _main.RegisterPlugin(new PluginRegistration { Id = "TestGated", Creator = () => "gated", CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Filters) });

            var ids = NLClientVM.Current.PluginRegistrations.Select(x => x.Id).ToList();
            Assert.Contains("TestOpen", ids);
            Assert.DoesNotContain("TestGated", ids);
            Assert.Equal("open", NLClientVM.Current.PluginRegistrations.Single(x => x.Id == "TestOpen").CreateInstance());
        }
    }
}
