// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. The shell icon of a file; inert here: this host extracts no icons, so Icon is always
// IntPtr.Zero, which callers take as "no icon".
using System;

namespace Locktime.Wpf
{
    public sealed class FileIcon : IDisposable
    {
        /// <summary>
        /// Flags asking for the small icon (the shell's icon | small-icon flags).
        /// </summary>
        public const int SmallIconFlags = 0x101;

        public FileIcon(string path, int flags)
        {
        }

        /// <summary>
        /// The icon handle; zero, as no icon is extracted on this host.
        /// </summary>
        public IntPtr Icon
        {
            get { return IntPtr.Zero; }
        }

        public void Dispose()
        {
        }
    }
}
