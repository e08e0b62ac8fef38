using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.RuleEditor;
using NLClientApp.RuleEditor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The rule list, the rule editor's save and the time-condition editor, on a client connected
    /// to the service stand-in. RuleEditorVM itself can't be built in this host (its rule types
    /// read a HotKey, whose Key lives in WindowsBase, and its type list reads LangExtension, a
    /// MarkupExtension), so the save is tested through RuleEditorHelper.SaveRule, which it calls.
    /// </summary>
    public class RuleEditorTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly NLClientVM _cli;

        public RuleEditorTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _cli = new NLClientVM(_client);
        }

        public void Dispose()
        {
            _client.Close();
        }

        /// <summary>
        /// NLClientVM answers a rule event by building a RuleVM, which this host can't load; the
        /// test drops those handlers and reads the rules back from the service.
        /// </summary>
        void DropRuleHandlers()
        {
            foreach (var name in new[] { "RuleAdded", "RuleUpdated" })
                typeof(NLClient).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_client, null);
        }

        [Fact]
        public void RuleList_FollowsTheClientsRules()
        {
            var vm = new RuleListVM();
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            vm.Client = _cli;
            Assert.Same(_cli.Rules, vm.Rules);

            vm.Client = null;
            Assert.Null(vm.Rules);
            Assert.Equal(new[] { "Rules", "Client", "Rules", "Client" }, changed);
        }

        [Fact]
        public void SaveRule_WithAZone_AddsTheAppFilterAndOneAndFilter_ThenReusesIt()
        {
            DropRuleHandlers();
            var zone = _cli.Filters.First(x => x.IsZone);
            var appFlt = _cli.CreateAppFilter(new AppId(@"C:\apps\a.exe"));

            var first = RuleEditorHelper.SaveRule(_cli, new FilterSelectItem(appFlt), new LimitRule(RuleDir.In, 5120), zone);

            Assert.True(first.fltCreated);
            Assert.Equal(FilterType.AND, first.fltModel.Type);
            var storedApp = _client.Filters.Single(x => x.Type == FilterType.Application);
            Assert.Equal(new[] { storedApp.Id, zone.Model.Id }, first.fltModel.BaseFilters);
            Assert.Equal(first.ruleModel.Id, _client.GetRules(first.fltModel.Id).Single().Id);

            var stored = _cli.Filters.Single(x => x.Model.Id == storedApp.Id);
            var second = RuleEditorHelper.SaveRule(_cli, new FilterSelectItem(stored), new FwRule(RuleDir.Out, FwAction.Deny), zone);

            Assert.False(second.fltCreated);
            Assert.Equal(first.fltModel.Id, second.fltModel.Id);
            Assert.Equal(2, _client.GetRules(first.fltModel.Id).Count());
        }

        [Fact]
        public void SaveRule_WithNoFilterChosen_Refuses()
        {
            var ex = Assert.Throws<Exception>(() => RuleEditorHelper.SaveRule(_cli, null, new IgnoreRule(RuleDir.Out)));
            Assert.Equal("Filter not selected", ex.Message);
        }

        [Fact]
        public void TimeConditionDays_RunInTheCulturesWeekOrder_AndTickTheConditionsDays()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var model = new TimeCondition();
                model.Days.Add(DayOfWeek.Sunday);

                var days = TimeConditionEditorVM.CreateDays(model);

                Assert.Equal(DayOfWeek.Monday, days.First().Day);
                Assert.Equal(DayOfWeek.Sunday, days.Last().Day);
                Assert.True(days.Last().IsChecked);

                days[0].IsChecked = true;
                days[0].IsChecked = true;
                days[6].IsChecked = false;
                Assert.Equal(new[] { DayOfWeek.Monday }, model.Days);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
