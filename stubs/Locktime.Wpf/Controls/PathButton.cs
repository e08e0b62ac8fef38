// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A button drawn with a path icon; here the plain WPF button.
using System.Windows.Controls;

namespace Locktime.Wpf.Controls
{
    public class PathButton : Button
    {
    }
}
