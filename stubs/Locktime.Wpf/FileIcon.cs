// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. The shell icon of a file: on Windows the shell's icon for the path (SHGetFileInfo),
// destroyed on Dispose; elsewhere no icon (IntPtr.Zero), which callers take as "no icon".
using System;
using System.Runtime.InteropServices;

namespace Locktime.Wpf
{
    public sealed class FileIcon : IDisposable
    {
        /// <summary>
        /// Flags asking for the small icon (the shell's icon | small-icon flags).
        /// </summary>
        public const int SmallIconFlags = 0x101;

        IntPtr _icon;

        public FileIcon(string path, int flags)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path))
                return;

            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), (uint)flags) != IntPtr.Zero)
                _icon = info.hIcon;
        }

        /// <summary>
        /// The icon handle, or zero when the file has none to give.
        /// </summary>
        public IntPtr Icon
        {
            get { return _icon; }
        }

        public void Dispose()
        {
            if (_icon != IntPtr.Zero)
            {
                DestroyIcon(_icon);
                _icon = IntPtr.Zero;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);
    }
}
