/*
 * Selects the client's filters that apply to a node directly or through a base filter, or returns
 * null when the node has no client.
 */
using NetLimiter.Service;
using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    public static class NodeWithFilterExtensions
    {
        public static IEnumerable<FilterVM> RelatedFilters(this INodeWithFilter node)
        {
            return node.Client?.Filters.Where(x => node.HasFilter(x) || x.BaseFilters.Any(y => node.HasFilter(y)));
        }
    }

}
