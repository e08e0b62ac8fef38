using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core.DataFilters
{
    /// <summary>
    /// Filters filter lists by the search text, which is looked for in the filter's name and in the
    /// names of its base filters.
    /// </summary>
    public class FilterDataFilter : DataFilter
    {
        /// <summary>
        /// Every filter matches while no search text is set.
        /// </summary>
        public bool IsMatch(FilterVM filter)
        {
            if (SearchString == null || SearchString.IsEmpty)
                return true;

            return IsMatch(filter, SearchString);
        }

        public static bool IsMatch(FilterVM filter, SearchStringParser searchString)
        {
            if (filter == null || searchString == null || searchString.IsEmpty)
                return false;

            return searchString.Search(filter.Name) || searchString.Search(filter.FullName);
        }
    }
}
