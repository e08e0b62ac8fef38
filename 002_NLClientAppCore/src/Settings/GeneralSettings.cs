using Microsoft.Win32;
using NLClientApp.Core.MarkupExtensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NLClientApp.Core.Settings
{
    /// <summary>
    /// Client-wide settings: start with Windows, language, first day of the month for the
    /// statistics, the global byte units, auto refresh and the nodes hidden in the activity view.
    /// Kept serializable because the whole object is stored as one value under its type name in
    /// NLSettings.
    /// </summary>
    [Serializable]
    public class GeneralSettings
    {
        const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string RunValueName = "NLClientApp";

        static GeneralSettings _default;

        /// <summary>
        /// Loaded once from NLSettings; if none is stored, a new instance is stored.
        /// </summary>
        public static GeneralSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue<GeneralSettings>(nameof(GeneralSettings), null);
                    if (_default == null)
                    {
                        _default = new GeneralSettings();
                        NLSettings.Default.SetValue(nameof(GeneralSettings), _default);
                    }
                    _default.Init();
                }
                return _default;
            }
        }

        bool _runOnStartup;
        string _langId;
        ushort _firstDayOfMonth = 1;
        bool _autoRefresh = true;
        ByteUnitsSource _byteUnitsSource = ByteUnitsSource.AutoBytes;
        ByteUnits _byteUnits = ByteUnits.Byte;
        ByteUnitsSystem _byteUnitsSystem = ByteUnitsSystem.Standard;
        List<string> _hiddenPaths = new List<string>();

        /// <summary>
        /// Raised when the global units, their source or the units system change.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ByteUnitsChanged;

        /// <summary>
        /// On Windows this is the program's own entry in the current user's Run key: the setter
        /// writes or removes it at once and the getter reads it back. Elsewhere only the value is
        /// kept.
        /// </summary>
        public bool RunOnStartup
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false))
                    {
                        return key?.GetValue(RunValueName) != null;
                    }
                }
                return _runOnStartup;
            }
            set
            {
                _runOnStartup = value;
                if (OperatingSystem.IsWindows())
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(RunKeyPath, true))
                    {
                        if (value)
                            key.SetValue(RunValueName, "\"" + Environment.ProcessPath + "\" /minimized");
                        else
                            key.DeleteValue(RunValueName, false);
                    }
                }
            }
        }

        /// <summary>
        /// UI culture name; null means the system language.
        /// </summary>
        public string LangId
        {
            get { return _langId; }
            set { _langId = value; }
        }

        /// <summary>
        /// Day (1 to 28) on which a statistics month starts.
        /// </summary>
        public ushort FirstDayOfMonth
        {
            get { return _firstDayOfMonth; }
            set { _firstDayOfMonth = value; }
        }

        public bool AutoRefresh
        {
            get { return _autoRefresh; }
            set { _autoRefresh = value; }
        }

        /// <summary>
        /// How values whose own setting is Default are shown: fixed units or automatic.
        /// </summary>
        public ByteUnitsSource ByteUnitsSource
        {
            get { return _byteUnitsSource; }
        }

        /// <summary>
        /// The fixed units used when ByteUnitsSource is not automatic.
        /// </summary>
        public ByteUnits ByteUnits
        {
            get { return _byteUnits; }
        }

        /// <summary>
        /// Names of the byte units (KB or KiB); a change renames them at once.
        /// </summary>
        public ByteUnitsSystem ByteUnitsSystem
        {
            get { return _byteUnitsSystem; }
            set
            {
                if (_byteUnitsSystem == value)
                    return;
                _byteUnitsSystem = value;
                ApplyByteUnitsSystem(value);
                OnByteUnitsChanged();
            }
        }

        public void SetUnits(ByteUnitsSource source, ByteUnits units)
        {
            if (_byteUnitsSource == source && _byteUnits == units)
                return;
            _byteUnitsSource = source;
            _byteUnits = units;
            OnByteUnitsChanged();
        }

        public bool IsPathInHidden(string path)
        {
            return path != null && _hiddenPaths.Exists(x => string.Equals(x, path, StringComparison.OrdinalIgnoreCase));
        }

        public void AddPathToHidden(string path)
        {
            if (path != null && !IsPathInHidden(path))
                _hiddenPaths.Add(path);
        }

        public void RemovePathFromHidden(string path)
        {
            if (path != null)
                _hiddenPaths.RemoveAll(x => string.Equals(x, path, StringComparison.OrdinalIgnoreCase));
        }

        void OnByteUnitsChanged()
        {
            ByteUnitsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The unit names start in the Standard system, so only another stored system needs
        /// applying.
        /// </summary>
        void Init()
        {
            if (_hiddenPaths == null)
                _hiddenPaths = new List<string>();
            if (_firstDayOfMonth < 1 || _firstDayOfMonth > 28)
                _firstDayOfMonth = 1;
            if (_byteUnitsSystem != ByteUnitsSystem.Standard)
                ApplyByteUnitsSystem(_byteUnitsSystem);
        }

        /// <summary>
        /// Kept apart so that the converter (a WPF class) is loaded only when the names change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ApplyByteUnitsSystem(ByteUnitsSystem system)
        {
            ByteUnitsToStringConverter.SetDefaultByteUnitsSystem(system);
        }
    }
}
