/*
 * Holds the chart's persisted display options behind a lazily created shared instance. Default
 * first reads the object stored under "ChartSettings" in NLSettings. If none is stored, it creates
 * one, stores it and applies defaults. Each property setter returns early when the value is
 * unchanged and otherwise raises SettingsChanged with null event data, which ChartControl handles
 * to reapply the options.
 */
using System;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;

namespace NLClientApp.Chart
{
    [Serializable]
    public class ChartSettings
    {
        public static ChartSettings _default;

        ChartStyleType _styleType;
        ChartTimePeriodType _timePerType;
        ChartStreamType _streamType;
        bool _singleYAxis;

        public ChartStyleType StyleType
        {
            get { return _styleType; }
            set
            {
                // The early return keeps repeated assignments from firing SettingsChanged, so
                // listeners react only to real changes.
                if (_styleType == value)
                    return;

                _styleType = value;

                if (SettingsChanged != null)
                    SettingsChanged(this, null);
            }
        }

        public ChartTimePeriodType TimePerType
        {
            get { return _timePerType; }
            set
            {
                if (_timePerType == value)
                    return;

                _timePerType = value;
                if (SettingsChanged != null)
                    SettingsChanged(this, null);
            }
        }

        public ChartStreamType StreamType
        {
            get { return _streamType; }
            set
            {
                if (_streamType == value)
                    return;

                _streamType = value;

                if (SettingsChanged != null)
                    SettingsChanged(this, null);
            }
        }

        /// <summary>
        /// The attribute keeps subscribers out of the serialized settings object.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SettingsChanged;

        public bool SingleYAxis
        {
            get { return _singleYAxis; }
            set
            {
                if (_singleYAxis == value)
                    return;

                _singleYAxis = value;
                if (SettingsChanged != null)
                    SettingsChanged(this, null);
            }
        }

        public static ChartSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = NLSettings.Default.GetValue("ChartSettings", (ChartSettings)null);
                    if (_default == null)
                    {
                        _default = new ChartSettings();
                        // Init runs only for a newly created instance; an instance loaded from
                        // NLSettings keeps its stored values.
                        NLSettings.Default.SetValue("ChartSettings", Default);
                        _default.Init();
                    }
                }

                return _default;
            }
        }

        private void Init()
        {
            // Each assignment raises SettingsChanged only if it differs from the field's initial
            // value; SingleYAxis already starts false, so that line changes nothing.
            this.StreamType = ChartStreamType.Both;
            this.TimePerType = ChartTimePeriodType.min10;
            this.StyleType = ChartStyleType.Line;
            this.SingleYAxis = false;
        }
    }
}
