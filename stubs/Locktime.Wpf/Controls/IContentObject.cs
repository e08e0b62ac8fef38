// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. One piece of content the layout can place: a named panel that builds its control.
namespace Locktime.Wpf.Controls
{
    public interface IContentObject
    {
        string Id { get; }
        string Name { get; }
        string ShortName { get; }
        int Width { get; set; }
        int Height { get; set; }

        /// <summary>
        /// The panel's control; an Exception object when it could not be built.
        /// </summary>
        object CreateContent();
    }
}
