// Stand-in for the maker's NLInterop library (NLInterop.CredHelper/CredInfo), which can't be had
// here; written from its callers. Credentials are kept in Windows' credential store (a generic
// credential per host and user); the prompt is the Windows credential dialog. Elsewhere there is
// no store: nothing is read, and no prompt can be shown (false), so nothing is written.
using System;
using System.ComponentModel;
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
        const string TargetPrefix = "NLClientApp:";

        static string Target(string host, string user)
        {
            return TargetPrefix + (host ?? "") + "/" + (user ?? "");
        }

        /// <summary>
        /// The stored credentials for the host and user, or null when there are none.
        /// </summary>
        public static CredInfo CredInfoRead(string host, string user)
        {
            if (!OperatingSystem.IsWindows())
                return null;

            IntPtr ptr;
            if (!CredRead(Target(host, user), CRED_TYPE_GENERIC, 0, out ptr))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ERROR_NOT_FOUND)
                    return null;
                throw new Win32Exception(error);
            }
            try
            {
                var cred = Marshal.PtrToStructure<CREDENTIAL>(ptr);
                return new CredInfo
                {
                    UserName = cred.UserName,
                    Password = cred.CredentialBlob == IntPtr.Zero ? "" : Marshal.PtrToStringUni(cred.CredentialBlob, cred.CredentialBlobSize / 2),
                    Save = true
                };
            }
            finally
            {
                CredFree(ptr);
            }
        }

        /// <summary>
        /// Stores the credentials for the host under their user name, replacing stored ones.
        /// </summary>
        public static void CredInfoWrite(string host, CredInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("The credential store is Windows' own");

            var password = info.Password ?? "";
            var blob = Marshal.StringToCoTaskMemUni(password);
            try
            {
                var cred = new CREDENTIAL
                {
                    Type = CRED_TYPE_GENERIC,
                    TargetName = Target(host, info.UserName),
                    CredentialBlobSize = password.Length * 2,
                    CredentialBlob = blob,
                    Persist = CRED_PERSIST_LOCAL_MACHINE,
                    UserName = info.UserName
                };
                if (!CredWrite(ref cred, 0))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                Marshal.ZeroFreeCoTaskMemUnicode(blob);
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
        const int ERROR_NOT_FOUND = 1168;
        const int CRED_TYPE_GENERIC = 1;
        const int CRED_PERSIST_LOCAL_MACHINE = 2;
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

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredReadW", SetLastError = true)]
        static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredWriteW", SetLastError = true)]
        static extern bool CredWrite(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll")]
        static extern void CredFree(IntPtr buffer);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, EntryPoint = "CredUIPromptForCredentialsW")]
        static extern int CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName, IntPtr reserved1, int iError,
            StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword,
            [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, int flags);
    }
}
