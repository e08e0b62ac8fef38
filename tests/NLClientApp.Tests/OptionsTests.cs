using NetLimiter.Service;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using System;
using System.Reflection;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The service options pages against a client of their own, connected to the service
    /// stand-in. The page view models are internal to NLClientApp.Modules, so they are made and
    /// edited through reflection, as the page's bindings would. The general page is left out: it
    /// reads the client's NLLicenseVM, which needs LangExtension (System.Xaml).
    /// </summary>
    public class OptionsTests : IDisposable
    {
        readonly NLClient _model = new NLClient();
        readonly NLClientVM _client;

        public OptionsTests()
        {
            _model.Connect("localhost", 0, null, null);
            _client = new NLClientVM(_model);
        }

        public void Dispose()
        {
            _model.Close();
        }

        internal static OptionsPageVM CreatePage(string name, params object[] args)
        {
            var type = Assembly.Load("NLClientApp.Modules").GetType("NLClientApp.MainWindow." + name, true);
            return (OptionsPageVM)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        internal static void Set(object page, string property, object value)
        {
            page.GetType().GetProperty(property).SetValue(page, value);
        }

        [Fact]
        public void ServiceFwPage_SavesTheFirewallAndBothDefaultActionsToTheService()
        {
            FwAction fwaIn, fwaOut;
            _model.GetDefaultFwAction(out fwaIn, out fwaOut);
            bool fwEnabled = _model.IsFwEnabled;
            var newOut = fwaOut == FwAction.Block ? FwAction.Allow : FwAction.Block;

            var page = CreatePage("OptionsServiceFwVM", _client);
            Set(page, "DefFwaOut", newOut);
            Set(page, "IsFwEnabled", !fwEnabled);
            Assert.True(page.HasChange);
            page.Save();

            FwAction savedIn, savedOut;
            _model.GetDefaultFwAction(out savedIn, out savedOut);
            Assert.Equal(fwaIn, savedIn);
            Assert.Equal(newOut, savedOut);
            Assert.Equal(!fwEnabled, _model.IsFwEnabled);
            Assert.False(page.HasChange);
        }
    }
}
