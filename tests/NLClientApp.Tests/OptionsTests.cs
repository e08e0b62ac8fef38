using NetLimiter.Service;
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using NLClientApp.MainWindow;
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

        /// <summary>
        /// The general page writes the settings only on save; reopened, it shows the saved value.
        /// </summary>
        [Fact]
        public void ClientGeneralPage_SavesTheFirstDayOfMonth()
        {
            ushort old = GeneralSettings.Default.FirstDayOfMonth, day = (ushort)(old == 15 ? 16 : 15);
            try
            {
                var page = CreatePage("OptionsClientGeneralVM");
                Set(page, "FirstDayOfMonth", day);
                Assert.Equal(old, GeneralSettings.Default.FirstDayOfMonth);

                page.Save();

                var reopened = CreatePage("OptionsClientGeneralVM");
                Assert.Equal(day, reopened.GetType().GetProperty("FirstDayOfMonth").GetValue(reopened));
            }
            finally
            {
                GeneralSettings.Default.FirstDayOfMonth = old;
            }
        }

        /// <summary>
        /// The language page's entries: a culture shows its English and native names with its id,
        /// an id that names no culture shows as itself.
        /// </summary>
        [Fact]
        public void LanguagePage_NamesEachLanguage()
        {
            Assert.Equal("German (Deutsch - de)", new OptionsLang("de").Name);
            Assert.Equal("German", new OptionsLang("de").SortKey);
            Assert.Equal("not a culture", new OptionsLang("not a culture").Name);
        }
    }
}
