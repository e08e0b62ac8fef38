using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.RuleEditor;
using NLClientApp.RuleEditor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The rule editor's save and the time-condition editor, on a client connected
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
        /// Saves as the editor does. NLClientVM answers the service's RuleAdded by building a
        /// RuleVM, which this host can't load (WindowsBase): that throws after the service stored
        /// the rule, so the test reads what the service stored.
        /// </summary>
        void SaveRule(FilterVM flt, Rule rule, FilterVM zone)
        {
            TestHost.IgnoringWindowsBase(() => RuleEditorHelper.SaveRule(_cli, new FilterSelectItem(flt), rule, zone));
        }

        [Fact]
        public void SaveRule_WithAZone_AddsTheAppFilterAndOneAndFilter_ThenReusesIt()
        {
            var zone = _cli.Filters.First(x => x.IsZone);

            SaveRule(_cli.CreateAppFilter(new AppId(@"C:\apps\a.exe")), new LimitRule(RuleDir.In, 5120), zone);

            var storedApp = _client.Filters.Single(x => x.Type == FilterType.Application);
            var and = _client.Filters.Single(x => x.Type == FilterType.AND);
            Assert.Equal(new[] { storedApp.Id, zone.Model.Id }, and.BaseFilters);
            Assert.IsType<LimitRule>(_client.GetRules(and.Id).Single());

            SaveRule(_cli.Filters.Single(x => x.Model.Id == storedApp.Id), new FwRule(RuleDir.Out, FwAction.Deny), zone);

            Assert.Equal(and.Id, _client.Filters.Single(x => x.Type == FilterType.AND).Id);
            Assert.Equal(2, _client.GetRules(and.Id).Count());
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
