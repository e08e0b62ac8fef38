/*
 * Serializable chart preferences shared through a lazily created Default instance. Each property
 * setter stores a new value and raises SettingsChanged with null event args, but only when the
 * value actually changes. Default first tries NLSettings under the "ChartSettings" key; if nothing
 * is stored it creates an instance, stores it there and applies the starting values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Markup;
using NetLimiter.Service;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.Settings;

namespace NLClientApp.TrafficChart2
{
    [Serializable]
    public class ChartSettings
    {
        /// <summary>
        /// Cache behind Default; it is public, so outside code can replace or clear it, and
        /// clearing makes the next Default read load again.
        /// </summary>
        public static ChartSettings _default;

        /// <summary>
        /// Excluded from serialization so saved settings never carry their subscribers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SettingsChanged;

        ChartStyleType _styleType;
        ChartTimePeriodType _timePerType;
        ChartStreamType _streamType;
        bool _singleYAxis;

        public ChartStyleType StyleType
        {
            get { return _styleType; }
            set
            {
                if (_styleType != value)
                {
                    _styleType = value;
                    if (SettingsChanged != null)
                        SettingsChanged(this, null);
                }
            }
        }
        public ChartTimePeriodType TimePerType
        {
            get { return _timePerType; }
            set
            {
                if (_timePerType != value)
                {
                    _timePerType = value;
                    if (SettingsChanged != null)
                        SettingsChanged(this, null);
                }
            }
        }
        public ChartStreamType StreamType
        {
            get { return _streamType; }
            set
            {
                if (_streamType != value)
                {
                    _streamType = value;
                    if (SettingsChanged != null)
                        SettingsChanged(this, null);
                }
            }
        }
        public bool SingleYAxis
        {
            get { return _singleYAxis; }
            set
            {
                if (_singleYAxis != value)
                {
                    _singleYAxis = value;
                    if (SettingsChanged != null)
                        SettingsChanged(this, null);
                }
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
                        // Reading Default here does not recurse, because _default was assigned
                        // just above.
                        NLSettings.Default.SetValue("ChartSettings", Default);
                        _default.Init();
                    }
                }

                return _default;
            }
        }

        /// <summary>
        /// Sets starting values through the properties; a freshly created instance has no
        /// subscribers yet, so no events reach anyone, and SingleYAxis is already false.
        /// </summary>
        void Init()
        {
            StreamType = ChartStreamType.Both;
            TimePerType = ChartTimePeriodType.min10;
            StyleType = ChartStyleType.Line;
            SingleYAxis = false;
        }
    }
}
