// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. One choice of a switching combo box; an ignored one is listed but not offered.
namespace Locktime.Wpf.Controls
{
    public class ComboSwitchItem
    {
        public string Name { get; set; }
        public bool IsIgnored { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
