/*
 * Holds two enums, each mapping Manual to 0 and Automatic to 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Modules.Applications
{
    public class AppDbSettings
    {
        public enum Update_AppListFromAppDb { Manual = 0, Automatic = 1 };

        public enum Update_OfAppDb { Manual = 0, Automatic = 1 };

    }
}
