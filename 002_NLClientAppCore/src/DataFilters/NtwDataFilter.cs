using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core.DataFilters
{
    /// <summary>
    /// Filters the network list by the search text, which is looked for in the network's name and
    /// id.
    /// </summary>
    public class NtwDataFilter : DataFilter
    {
        /// <summary>
        /// Every network matches while no search text is set.
        /// </summary>
        public bool IsMatch(NetworkVM network)
        {
            if (SearchString == null || SearchString.IsEmpty)
                return true;
            if (network == null)
                return false;

            return SearchString.Search(network.Name) || SearchString.Search(network.Model?.Id);
        }
    }
}
