/*
 * Builds a FilterEditorVM for a new filter on an NLClientVM that wraps a freshly connected
 * NLClient, then checks what the editor offers. xUnit makes a new instance for each test, so each
 * test gets its own connection, and Dispose closes it.
 */
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The filter editor's view model on a client of the service stand-in.
    /// </summary>
    public class FilterEditorTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly NLClientVM _cli;

        public FilterEditorTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _cli = new NLClientVM(_client);
        }

        public void Dispose()
        {
            _client.Close();
        }

        [Fact]
        public void NewFilterSwitchedToComposite_OffersTheBaseFilters()
        {
            var web = _client.AddFilter(new Filter("Web"));
            // The null second argument gives an editor for a new filter, whose BaseFilters list is
            // not built yet.
            var vm = new FilterEditorVM(_cli, null);
            Assert.Null(vm.BaseFilters);

            // Switching to Composite changes the underlying model's type and fills BaseFilters
            // with the client's filters, including the one just stored.
            vm.Type = FilterType.Composite;

            Assert.Equal(FilterType.Composite, vm.Filter.Model.Type);
            Assert.Contains(vm.BaseFilters, x => x.Model.Id == web.Id);
            Assert.All(vm.BaseFilters, x => Assert.True(x.IsBaseFilter));
        }

        [Fact]
        public void PerTypes_ListEachPerTypeOnce()
        {
            var vm = new FilterEditorVM(_cli, null);

            // Assert.Equal compares the sequences in order, so both the order and the absence of
            // duplicates are fixed here.
            Assert.Equal(new[] { FilterPerType.None, FilterPerType.Connection, FilterPerType.Process, FilterPerType.Application }, vm.PerTypes);
        }
    }
}
