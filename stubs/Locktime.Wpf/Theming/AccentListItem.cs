// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. One accent offered for choice: its id, shown name and colours.
using System.Windows.Media;

namespace Locktime.Wpf.Theming
{
    public class AccentListItem
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The window background of a base accent, or the colour of a colour accent.
        /// </summary>
        public Color BgColor { get; set; }

        /// <summary>
        /// The text colour on BgColor.
        /// </summary>
        public Color FgColor { get; set; }

        /// <summary>
        /// A base accent (dark, white, black) sets the window colours and can be the main accent;
        /// the others are colours for the two alternate accents.
        /// </summary>
        public bool IsBase { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
