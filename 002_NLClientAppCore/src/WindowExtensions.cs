using System;
using System.Windows;

namespace NLClientApp.Core
{
    /// <summary>
    /// UIHelper's message boxes as extension methods of a window: this.ShowError(ex).
    /// </summary>
    public static class WindowExtensions
    {
        public static void ShowWarning(this Window window, string message)
        {
            UIHelper.ShowWarning(window, message);
        }

        public static void ShowError(this Window window, Exception ex)
        {
            UIHelper.ShowError(window, ex);
        }
    }
}
