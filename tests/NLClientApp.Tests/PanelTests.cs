using NetLimiter.Service;
using NLClientApp.Activity;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.QuotaLoader;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.AppSelector;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The panels' logic that loads without WPF, on a client of the service stand-in. PriVM (the
    /// priorities panel) can't be built here: its constructor reads texts through LangExtension
    /// (System.Xaml). Nor can the quota panel's rows: QuotasVM holds a DispatcherTimer and a
    /// QuotaRuleVM reads its HotKey (both WindowsBase).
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

        /// <summary>
        /// Runs posted work at once, as the UI thread would later.
        /// </summary>
        class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        [Fact]
        public void AppSelectorSearch_ShowsMatchingAppsAndFilters()
        {
            _cli.Apps.Add(AppVM.Create(_cli, new AppInfo(new AppId(Path.Combine(Path.GetTempPath(), "tool.exe")))));
            _cli.Apps.Add(AppVM.Create(_cli, new AppInfo(new AppId(Path.Combine(Path.GetTempPath(), "game.exe")))));
            _client.AddFilter(new Filter("Tools"));
            _client.AddFilter(new Filter("Games"));

            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                var vm = new AppSelectorVM(_cli);
                vm.SearchString = "tool";

                Assert.Equal(new[] { "tool.exe" }, vm.Apps.Where(x => x.IsVisible).Select(x => x.Name));
                // A filter without base filters is found by its name.
                Assert.Contains(vm.Filters, x => x.Name == "Tools" && x.IsVisible);
                Assert.Contains(vm.Filters, x => x.Name == "Games" && !x.IsVisible);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        [Fact]
        public void RemovingTheLastColProfile_MovesTheActiveIndexToTheNewLast()
        {
            var settings = new ActivitySettings { ActiveColProfileIx = 2 };

            Assert.True(settings.RemoveColProfile(settings.ActiveColProfile));

            Assert.Equal(1, settings.ActiveColProfileIx);
            Assert.Equal("Limiter", settings.ActiveColProfile.Name);
            Assert.False(settings.RemoveColProfile(new ColProfile()));
        }

        /// <summary>
        /// The panel's profile chooser sets the active index; the columns shown and the ones the
        /// options page edits are then the chosen profile's.
        /// </summary>
        [Fact]
        public void ChoosingAColProfile_ShowsAndEditsItsColumns()
        {
            var settings = new ActivitySettings { ActiveColProfileIx = 1 };

            Assert.Equal(new[] { ActivityColumnId.Name, ActivityColumnId.RateIn, ActivityColumnId.RateOut,
                ActivityColumnId.LimitIn, ActivityColumnId.LimitOut, ActivityColumnId.Priority },
                settings.ColumnInfos.Where(x => x.IsEnabled).Select(x => x.ColumnId));
            settings.GetColumnInfo(ActivityColumnId.TotalIn).IsEnabled = true;

            settings.ActiveColProfileIx = 2;

            Assert.Equal(new[] { ActivityColumnId.Name, ActivityColumnId.RateIn, ActivityColumnId.RateOut,
                ActivityColumnId.FwIn, ActivityColumnId.FwOut },
                settings.ColumnInfos.Where(x => x.IsEnabled).Select(x => x.ColumnId));
            Assert.True(settings.ColProfiles[1].TotalInColumnInfo.IsEnabled);
            // The firewall columns need a licence feature the stand-in's licence lacks.
            Assert.False(settings.GetColumnInfo(ActivityColumnId.FwIn).CheckLicense(_client.License));
        }

        /// <summary>
        /// The quotas panel's refresh: a state for each quota rule, and loads within the cache
        /// age share one answer. NLClientVM answers the added rule by building a RuleVM, which
        /// this host can't load (WindowsBase), after the service stored it.
        /// </summary>
        [Fact]
        public void QuotasPanelLoad_GivesEachQuotaRulesState_SharedWithinTheCacheAge()
        {
            var flt = _client.AddFilter(new Filter("Downloads"));
            void AddQuota(RuleDir dir) => TestHost.IgnoringWindowsBase(() => _client.AddRule(flt.Id, new QuotaRule(dir, 1024)));
            AddQuota(RuleDir.In);

            var states = QuotaLoader.LoadAsync(_cli, 100).Result;
            Assert.Equal(_client.GetRules(flt.Id).Single().Id, states.Single().QuotaRuleId);

            AddQuota(RuleDir.Out);
            Assert.Single(QuotaLoader.LoadAsync(_cli, 100).Result);
            Thread.Sleep(200);
            Assert.Equal(2, QuotaLoader.LoadAsync(_cli, 100).Result.Count);
        }
    }
}
