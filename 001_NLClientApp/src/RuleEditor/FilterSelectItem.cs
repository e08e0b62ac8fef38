using NetLimiter.Service;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.RuleEditor
{
    /// <summary>
    /// One choice in the rule editor's filter list: an existing filter, or an application not yet
    /// covered by one (then Filter is null and RuleEditorHelper.SaveRule creates the app filter).
    /// </summary>
    public class FilterSelectItem
    {
        public FilterVM Filter { get; }
        public AppId AppId { get; }

        public FilterSelectItem(FilterVM filter)
        {
            Filter = filter;
        }
    }
}
