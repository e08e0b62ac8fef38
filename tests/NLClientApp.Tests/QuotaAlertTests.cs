using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.QuotaAlert;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// QuotaAlertVM's constructor builds a byte converter (an IValueConverter, PresentationFramework)
    /// and QuotaRuleVM's reads a HotKey (WindowsBase), so neither can be constructed in this host;
    /// both are made without their constructors and given the rule as the program gives it.
    /// </summary>
    public class QuotaAlertTests
    {
        static QuotaAlertVM AlertFor(QuotaRule model)
        {
            var rule = (QuotaRuleVM)RuntimeHelpers.GetUninitializedObject(typeof(QuotaRuleVM));
            typeof(RuleVM).GetField("_model", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(rule, model);
            var vm = (QuotaAlertVM)RuntimeHelpers.GetUninitializedObject(typeof(QuotaAlertVM));
            vm.QuotaRule = rule;
            return vm;
        }

        [Fact]
        public void TimePeriod_IsTheResetCondition_OrNeverWithoutOne()
        {
            var old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var model = new QuotaRule(RuleDir.In, 1024);
                var start = new TimeCondition { Action = RuleConditionAction.Start, TimeConditionType = TimeConditionType.Once };
                model.Conditions.Add(start);
                Assert.Equal("Never", AlertFor(model).TimePeriod);

                model.Conditions.Add(new TimeCondition
                {
                    Action = RuleConditionAction.Matched,
                    TimeConditionType = TimeConditionType.DayOfMonth,
                    DayOfMonth = 15,
                    Time = new DateTime(2025, 1, 1, 6, 30, 0, DateTimeKind.Local).ToUniversalTime()
                });
                Assert.Equal("Day of month: 15, 06:30", AlertFor(model).TimePeriod);
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }
    }
}
