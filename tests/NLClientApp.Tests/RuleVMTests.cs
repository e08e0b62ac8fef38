using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Rule edits travel on the rule's model, which the program hands to the service (here the
    /// in-process stand-in). RuleVM and its subclasses (IgnoreRuleVM among them) can't be built in
    /// this host: their constructor reads the rule's HotKey, whose Key type lives in WindowsBase.
    /// A time condition view model loads without WPF; RuleVM.TimeConditions puts its Model into
    /// the rule's Conditions, as done here by hand.
    /// </summary>
    public class RuleVMTests : IDisposable
    {
        readonly NLClient _client = new NLClient();

        public RuleVMTests()
        {
            _client.Connect("localhost", 4045, null, null);
        }

        public void Dispose()
        {
            _client.Close();
        }

        [Fact]
        public void TimeConditionEditedInLocalTime_ReachesTheServiceInUtc()
        {
            var flt = _client.AddFilter(new Filter("Web"));
            var rule = _client.AddRule(flt.Id, new IgnoreRule(RuleDir.Out));
            var local = new DateTime(2030, 5, 1, 8, 30, 0, DateTimeKind.Local);

            var cond = new TimeConditionVM(new TimeCondition());
            cond.Action = RuleConditionAction.Start;
            cond.TimeConditionType = TimeConditionType.Once;
            cond.Time = local;
            rule.Conditions.Add(cond.Model);
            _client.UpdateRule(rule);

            var stored = (TimeCondition)_client.GetRules(flt.Id).Single().Conditions.Single();
            Assert.Equal(RuleConditionAction.Start, stored.Action);
            Assert.Equal(TimeConditionType.Once, stored.TimeConditionType);
            Assert.Equal(local.ToUniversalTime(), stored.Time);
            Assert.Equal(local, new TimeConditionVM(stored).Time);
        }
    }
}
