using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Group node of the Info panel under which filters are listed; the Info panel picks its
    /// template by this type.
    /// </summary>
    public class FiltersNode
    {
        public FiltersNode(IEnumerable<FilterVM> filters)
        {
            Filters = filters?.ToList() ?? new List<FilterVM>();
        }

        public IReadOnlyList<FilterVM> Filters { get; }
    }
}
