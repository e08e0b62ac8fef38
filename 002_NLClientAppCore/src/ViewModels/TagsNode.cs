using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Group node of the Info panel under which tags are listed; the Info panel picks its
    /// template by this type.
    /// </summary>
    public class TagsNode
    {
        public TagsNode(IEnumerable<string> tags)
        {
            Tags = tags?.ToList() ?? new List<string>();
        }

        public IReadOnlyList<string> Tags { get; }

        public bool HasTags => Tags.Count > 0;
    }
}
