using System;
using System.Windows.Input;

namespace NLClientApp.Core
{
    /// <summary>
    /// A global hot key: a key with its modifiers (Ctrl or Ctrl+Alt). Stored in HotkeySettings.
    /// </summary>
    [Serializable]
    public class HotKey
    {
        public Key Key { get; set; }
        public ModifierKeys ModifierKeys { get; set; }

        /// <summary>
        /// For example "Alt+Control+K".
        /// </summary>
        public override string ToString()
        {
            return ModifierKeys.ToString().Replace(", ", "+") + "+" + Key.ToString();
        }
    }
}
