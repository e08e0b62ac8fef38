// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A combo box; here the plain WPF one.
using System.Windows.Controls;

namespace Locktime.Wpf.Controls
{
    public class ComboBoxEx : ComboBox
    {
    }
}
