using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core.DataFilters
{
    /// <summary>
    /// Filters rule lists (Rules, Blocker) by the search text: a rule matches when its filter's
    /// name does.
    /// </summary>
    public class RuleDataFilter : DataFilter
    {
        /// <summary>
        /// Every rule matches while no search text is set.
        /// </summary>
        public bool IsMatch(RuleVM rule)
        {
            if (SearchString == null || SearchString.IsEmpty)
                return true;
            if (rule == null)
                return false;

            return FilterDataFilter.IsMatch(rule.Filter, SearchString);
        }
    }
}
