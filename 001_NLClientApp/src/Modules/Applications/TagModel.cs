/*
 * Pairs a tag with a description. Name and ToString read the tag, which must be non-null.
 */
using NLClientApp.AppDb;

namespace NLClientApp.Modules.Applications
{
    public class TagModel
    {
        public AdTag Tag { get; set; }
        public string Description { get; set; } 
        public string Name { get => Tag.Name; }
        public override string ToString()
        {
            return Tag.Name;
        }
    }
}
