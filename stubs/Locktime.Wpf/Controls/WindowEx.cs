// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Window helpers: the system's light/dark app theme and the custom title bar default.
using Microsoft.Win32;

namespace Locktime.Wpf.Controls
{
    public static class WindowEx
    {
        const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        /// <summary>
        /// Whether windows get the custom title bar unless told otherwise; the app sets it from
        /// its settings.
        /// </summary>
        public static bool CustomTitleBarEnabledDefaultValue { get; private set; }

        public static void SetCustomTitleBarEnabledDefaultValue(bool value)
        {
            CustomTitleBarEnabledDefaultValue = value;
        }

        /// <summary>
        /// True when the user's Windows app theme is dark (AppsUseLightTheme is 0). False when it
        /// is light or cannot be read.
        /// </summary>
        public static bool IsSystemDarkTheme
        {
            get
            {
                try
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                    {
                        var value = key?.GetValue("AppsUseLightTheme");
                        return value is int i && i == 0;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
