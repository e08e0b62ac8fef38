using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The global search box as the panels use it: a DataFilter holds the shared parser and is told
    /// when its text changes.
    /// </summary>
    public class SearchTests
    {
        [Fact]
        public void NetworkSearch_MatchesAndRejectsByName_AndEmptyTextMatchesAll()
        {
            var parser = new SearchStringParser();
            var filter = new NtwDataFilter { SearchString = parser };
            int changes = 0;
            filter.Changed += (s, e) => changes++;
            var home = new NetworkVM(null, new NetworkInfo { Id = "{A}", Name = "Home WiFi" });
            var office = new NetworkVM(null, new NetworkInfo { Id = "{B}", Name = "Office" });

            parser.Update("wifi");
            filter.OnSearchStringChanged();

            Assert.Equal(1, changes);
            Assert.True(filter.IsActive);
            Assert.True(filter.IsMatch(home));
            Assert.False(filter.IsMatch(office));

            parser.Update("  ");
            filter.OnSearchStringChanged();

            Assert.False(filter.IsActive);
            Assert.True(filter.IsMatch(home));
            Assert.True(filter.IsMatch(office));
        }

        [Fact]
        public void QuotedText_IsOneTerm_AndAnyTermMatches()
        {
            var parser = new SearchStringParser();
            parser.Update("\"home net\" office");

            Assert.True(parser.Search("My HOME NET 2"));
            Assert.True(parser.Search("Office"));
            Assert.False(parser.Search("home"));
            Assert.False(parser.Search(null));
        }

        [Fact]
        public void Clear_ResetsEveryFilterValueAndTheSearch_WithOneChange()
        {
            var parser = new SearchStringParser();
            var filter = new ActivityDataFilter { SearchString = parser };
            filter.CnnType_Listen = true;
            filter.HasCnns_True = true;
            parser.Update("chrome");
            filter.OnSearchStringChanged();
            int changes = 0;
            filter.Changed += (s, e) => changes++;

            filter.Clear();

            Assert.False(filter.CnnType_Listen);
            Assert.False(filter.HasCnns_True);
            Assert.True(parser.IsEmpty);
            Assert.False(filter.IsActive);
            Assert.Equal(1, changes);
        }
    }
}
