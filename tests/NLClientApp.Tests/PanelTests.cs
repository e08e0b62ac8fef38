using NetLimiter.Service;
using NLClientApp.Activity;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.AppSelector;
using NLClientApp.Priorities;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Panels of the main window through their view models, on a client of the service stand-in.
    /// </summary>
    public class PanelTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly NLClientVM _cli;

        public PanelTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _cli = new NLClientVM(_client);
        }

        public void Dispose()
        {
            _client.Close();
        }

        [Fact]
        public void Priorities_ApplySendsTheFormValues_ResetTakesBackAnEdit()
        {
            var vm = new PriVM { Client = _cli };

            vm.CriticalMin.Value = 50;
            Assert.Equal(50, vm.CriticalMax.Value);
            Assert.True(vm.HasChange);
            vm.Apply();

            Assert.Equal(50, _client.PrioritySettings.ReservationPercent);
            Assert.Equal(50, _client.PrioritySettings.CriticalPercent);
            Assert.Equal(70, _client.PrioritySettings.HighPercent);

            vm.HighMax.Value = 10;
            vm.Reset();
            Assert.Equal(70, vm.HighMax.Value);
            Assert.False(vm.HasChange);
        }
    }
}
