// Stand-in for the maker's NLInterop library (NLInterop.CredHelper/CredInfo), which can't be had
// here; written from its callers. Credentials are kept in memory for the life of the process; the
// prompt is the Windows credential dialog, and elsewhere no prompt can be shown (false).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace NLInterop
{
    public class CredInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The user asked to remember the credentials.
        /// </summary>
        public bool Save { get; set; }
    }

    public static class CredHelper
    {
        static readonly Dictionary<string, CredInfo> _store = new Dictionary<string, CredInfo>(StringComparer.OrdinalIgnoreCase);

        static string Key(string host, string user)
        {
            return (host ?? "") + "\n" + (user ?? "");
        }

        /// <summary>
        /// The stored credentials for the host and user, or null when there are none.
        /// </summary>
        public static CredInfo CredInfoRead(string host, string user)
        {
            lock (_store)
            {
                CredInfo info;
                if (!_store.TryGetValue(Key(host, user), out info))
                    return null;
                return new CredInfo { UserName = info.UserName, Password = info.Password, Save = info.Save };
            }
        }

        /// <summary>
        /// Stores the credentials for the host under their user name.
        /// </summary>
        public static void CredInfoWrite(string host, CredInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            lock (_store)
            {
                _store[Key(host, info.UserName)] = new CredInfo { UserName = info.UserName, Password = info.Password, Save = info.Save };
            }
        }

        /// <summary>
        /// Asks the user for a user name and password, starting from info.UserName; on OK fills
        /// info (UserName, Password, Save) and gives true. Cancel, or no way to show a prompt,
        /// gives false.
        /// </summary>
        public static bool PromptForCredentials(IntPtr ownerHwnd, string caption, string message, CredInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (!OperatingSystem.IsWindows())
                return false;

            var ui = new CREDUI_INFO
            {
                cbSize = Marshal.SizeOf<CREDUI_INFO>(),
                hwndParent = ownerHwnd,
                pszMessageText = message,
                pszCaptionText = caption,
                hbmBanner = IntPtr.Zero
            };
            var user = new StringBuilder(info.UserName ?? "", CREDUI_MAX_USERNAME_LENGTH + 1);
            var password = new StringBuilder(CREDUI_MAX_PASSWORD_LENGTH + 1);
            bool save = info.Save;

            int res = CredUIPromptForCredentials(ref ui, caption, IntPtr.Zero, 0,
                user, user.Capacity, password, password.Capacity, ref save,
                CREDUI_FLAGS_GENERIC_CREDENTIALS | CREDUI_FLAGS_ALWAYS_SHOW_UI | CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX | CREDUI_FLAGS_DO_NOT_PERSIST);

            if (res != NO_ERROR)
                return false;

            info.UserName = user.ToString();
            info.Password = password.ToString();
            info.Save = save;
            return true;
        }

        const int NO_ERROR = 0;
        const int CREDUI_MAX_USERNAME_LENGTH = 513;
        const int CREDUI_MAX_PASSWORD_LENGTH = 256;
        const int CREDUI_FLAGS_ALWAYS_SHOW_UI = 0x80;
        const int CREDUI_FLAGS_DO_NOT_PERSIST = 0x2;
        const int CREDUI_FLAGS_GENERIC_CREDENTIALS = 0x40000;
        const int CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX = 0x40;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUIPromptForCredentialsW")]
        static extern int CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName, IntPtr reserved1, int iError,
            StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword,
            [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, int flags);
    }
}
