using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;

namespace NLClientApp.Core
{
    /// <summary>
    /// The hot keys that toggle rules, by rule id. Stored as one value in NLSettings.
    /// </summary>
    [Serializable]
    public class HotkeySettings
    {
        static HotkeySettings _default;

        public static HotkeySettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<HotkeySettings>(nameof(HotkeySettings), null);
                    if (_default == null)
                    {
                        _default = new HotkeySettings();
                        NLSettings.Default.SetValue(nameof(HotkeySettings), _default);
                    }
                }
                return _default;
            }
        }

        Dictionary<string, HotKey> _ruleHotkeys = new Dictionary<string, HotKey>();

        /// <summary>
        /// Sets the rule's hot key; null removes it. A rule without an id (not yet saved) has none.
        /// </summary>
        public void AddRuleHotkey(string ruleId, HotKey hotKey)
        {
            if (ruleId == null)
                return;
            if (hotKey == null)
                _ruleHotkeys.Remove(ruleId);
            else
                _ruleHotkeys[ruleId] = hotKey;
        }

        public HotKey GetRuleHotKey(string ruleId)
        {
            HotKey hotKey;
            if (ruleId != null && _ruleHotkeys.TryGetValue(ruleId, out hotKey))
                return hotKey;
            return null;
        }
    }
}
