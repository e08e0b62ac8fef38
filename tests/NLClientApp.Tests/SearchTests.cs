/*
 * Tests the search-text parser and the data filters that hold it. The parser is given text with
 * Update, and the filter is told through OnSearchStringChanged. The tests then check IsActive,
 * IsMatch and how often Changed fires. The last test uses the parser shared by MainVM.Current, so
 * a Clear made through one filter must also empty the main SearchString and notify its
 * SearchStringChanged subscribers once.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using System;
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
            // The filter holds a reference to the parser, so each Update below is paired with an
            // OnSearchStringChanged call, and the test counts Changed events from those calls.
            var parser = new SearchStringParser();
            var filter = new NtwDataFilter { SearchString = parser };
            int changes = 0;
            filter.Changed += (s, e) => changes++;
            var home = new NetworkVM(null, new NetworkInfo { Id = "{A}", Name = "Home WiFi" });
            var office = new NetworkVM(null, new NetworkInfo { Id = "{B}", Name = "Office" });

            // One Update followed by one OnSearchStringChanged is expected to raise Changed
            // exactly once. "wifi" matches "Home WiFi" whatever the letter case, and it does not
            // match "Office".
            parser.Update("wifi");
            filter.OnSearchStringChanged();

            Assert.Equal(1, changes);
            Assert.True(filter.IsActive);
            Assert.True(filter.IsMatch(home));
            Assert.False(filter.IsMatch(office));

            // Text made only of spaces counts as no search, so the filter turns inactive and
            // matches every item.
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
            // The quoted phrase becomes one term and office becomes another. A text matches when
            // any one term occurs in it, whatever the case. "home" alone fails because the phrase
            // "home net" is not in it, and null text is expected never to match.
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
            // The handler is attached only after setup, so the count sees Clear alone. Resetting
            // two flags and the search must raise Changed once in total, not once per value.
            int changes = 0;
            filter.Changed += (s, e) => changes++;

            filter.Clear();

            Assert.False(filter.CnnType_Listen);
            Assert.False(filter.HasCnns_True);
            Assert.True(parser.IsEmpty);
            Assert.False(filter.IsActive);
            Assert.Equal(1, changes);
        }

        /// <summary>
        /// A panel's Clear on the main search box's shared parser empties the box's text, so the
        /// other panels are told and stop filtering.
        /// </summary>
        [Fact]
        public void Clear_OnTheSharedParser_ClearsTheMainSearchText()
        {
            // MainVM.Current is one object shared by every test, so the handler is removed in
            // finally to leave no extra subscriber behind.
            var main = MainVM.Current;
            var filter = new ActivityDataFilter { SearchString = main.SearchStringParser };
            main.SearchString = "chrome";
            filter.OnSearchStringChanged();
            int told = 0;
            EventHandler handler = (s, e) => told++;
            main.SearchStringChanged += handler;
            try
            {
                // Clearing through the filter must empty MainVM's SearchString as well as its
                // parser, and SearchStringChanged must fire exactly once.
                filter.Clear();

                Assert.True(string.IsNullOrEmpty(main.SearchString));
                Assert.True(main.SearchStringParser.IsEmpty);
                Assert.Equal(1, told);
                Assert.False(filter.IsActive);
            }
            finally
            {
                main.SearchStringChanged -= handler;
            }
        }
    }
}
