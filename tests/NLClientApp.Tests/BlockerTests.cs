using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.Blocker;
using NLClientApp.Modules.RuleTable;
using System;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Blocker rows on a client of the service stand-in. Only rows without rules can be built in
    /// this host: a rule view model's constructor needs WindowsBase (so do BlockerVM's collection
    /// views, RuleTableVM's weak events, and the rule-adding paths of QuickBlockerItem and
    /// InlineRuleVM, which the service's RuleAdded turns into a FwRuleVM).
    /// </summary>
    public class BlockerTests : IDisposable
    {
        readonly NLClientVM _client;

        public BlockerTests()
        {
            var model = new NLClient();
            model.Connect("localhost", 4045, null, null);
            _client = new NLClientVM(model);
        }

        public void Dispose()
        {
            _client.Model.Close();
        }

        FilterVM AddFilter(string name)
        {
            var stored = _client.Model.AddFilter(new Filter(name));
            return _client.Filters.Single(x => x.Model.Id == stored.Id);
        }

        [Fact]
        public void GroupRows_TakeTheGroupWeight_AndSortByFilterName()
        {
            var group = new RuleGroup(2);
            var web = group.AddEmptyRow(AddFilter("web"));
            var games = group.AddEmptyRow(AddFilter("games"));

            Assert.Equal(2, web.TargetWeight);
            var sorter = new RowSorter(BlockerSortBy.Name);
            Assert.Equal(new[] { games, web }, group.Rows.OrderBy(x => x, Comparer(sorter)));

            sorter.SortDirecion = -1;
            Assert.Equal(new[] { web, games }, group.Rows.OrderBy(x => x, Comparer(sorter)));
        }

        /// <summary>
        /// The Add button makes a row on an app filter the service does not have yet; saving the
        /// first rule stores the filter, and the row must move onto the stored one so the rule
        /// lands in it.
        /// </summary>
        [Fact]
        public void RowOfANewAppFilter_TakesTheStoredFilter_AndGoesWithIt()
        {
            var group = new RuleGroup(1);
            var pending = _client.CreateAppFilter(new AppId(@"C:\Tools\tool.exe"));
            pending.Name = "tool";
            var row = group.AddEmptyRow(pending);
            var otherApp = _client.CreateAppFilter(new AppId(@"C:\Tools\other.exe"));
            otherApp.Name = "tool";
            var other = group.AddEmptyRow(otherApp);

            var stored = _client.Model.AddFilter(pending.Model);
            var flt = _client.Filters.Single(x => x.Model.Id == stored.Id);

            Assert.False(other.UpdateFilter(flt));
            Assert.True(row.UpdateFilter(flt));
            Assert.Same(flt, row.Node);

            group.RemoveFilter(flt);
            Assert.Equal(new[] { other }, group.Rows);
        }

        static System.Collections.Generic.IComparer<RuleTableRow> Comparer(RowSorter sorter)
        {
            return System.Collections.Generic.Comparer<RuleTableRow>.Create((x, y) => sorter.Compare(x, y));
        }
    }
}
