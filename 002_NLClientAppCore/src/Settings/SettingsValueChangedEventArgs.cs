/*
 * Carries the name of the setting whose value changed.
 */
using System;
namespace NLClientApp.Core.Settings
{
    public class SettingsValueChangedEventArgs : EventArgs
    {
        public string ValueName { get; set; }
    }
}
