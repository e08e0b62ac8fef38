// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. The icon of a store (UWP) package; inert here: this host reads no package manifests.
namespace Locktime.Wpf
{
    public class UwpIcon
    {
        /// <summary>
        /// Would pick the package's best 44px logo; this host has none to pick, so nothing changes.
        /// </summary>
        public void FindBestIcon44()
        {
        }
    }
}
