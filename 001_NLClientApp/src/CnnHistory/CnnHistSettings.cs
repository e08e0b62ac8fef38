/*
 * Keeps one shared instance, loaded lazily from NLSettings under "CnnHistSettings"; when nothing
 * is saved there, it stores a fresh default. It raises SettingsChanged only when a column's
 * visibility or the resize flag actually changes.
 */
using System;
using System.Collections.Generic;
using NLClientApp.Core.Settings;

namespace NLClientApp.CnnHistory
{
    /// <summary>
    /// Connection history options, kept in NLSettings under "CnnHistSettings": the hidden
    /// columns (so a new column shows by default) and whether the columns keep their widths.
    /// </summary>
    [Serializable]
    public class CnnHistSettings
    {
        private static CnnHistSettings _default;

        /// <summary>
        /// The event field is not serialized, so the subscribed panels are not written with the
        /// settings.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SettingsChanged;

        private List<CnnHistColumn> _hiddenColumns = new List<CnnHistColumn>();
        private bool _dontAutoResizeColumns;

        public static CnnHistSettings Default
        {
            get
            {
                if (_default == null)
                {
                    // A null result means no settings are saved yet.
                    _default = NLSettings.Default.GetValue("CnnHistSettings", (CnnHistSettings)null);
                    if (_default == null)
                    {
                        _default = new CnnHistSettings();
                        // The fresh instance is stored so that the next load finds it.
                        NLSettings.Default.SetValue("CnnHistSettings", _default);
                    }
                }
                return _default;
            }
        }

        public bool DontAutoResizeColumns
        {
            get { return _dontAutoResizeColumns; }
            set
            {
                if (_dontAutoResizeColumns != value)
                {
                    _dontAutoResizeColumns = value;
                    SettingsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsColumnVisible(CnnHistColumn column)
        {
            return !_hiddenColumns.Contains(column);
        }

        public void SetColumnVisible(CnnHistColumn column, bool visible)
        {
            // Returning early keeps the hidden list free of duplicates and raises no event when
            // nothing changes.
            if (IsColumnVisible(column) == visible)
                return;
            if (visible)
                _hiddenColumns.Remove(column);
            else
                _hiddenColumns.Add(column);
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
