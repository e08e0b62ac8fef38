// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. The base of notification and dialog windows; here a plain WPF window.
using System.Windows;

namespace Locktime.Wpf.Controls
{
    public class NotifWindow : Window
    {
    }
}
