// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Turns the content named in a layout (a panel id) into a content object.
namespace Locktime.Wpf.Controls
{
    public interface IContentHandler
    {
        /// <summary>
        /// Null when the content is not known.
        /// </summary>
        IContentObject Create(object content);
    }
}
