/*
 * Backs the general client options page. The view model copies RunOnStartup, FirstDayOfMonth and
 * ByteUnitsSystem from GeneralSettings.Default into OptionsValue wrappers, registering for each a
 * callback that writes the value back to the settings. The page binds to the wrapper properties
 * and to two lists that supply its choices.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Interaction logic for OptionsClientGeneral.xaml
    /// </summary>
    public partial class OptionsClientGeneral : UserControl
    {
        public OptionsClientGeneral()
        {
            // The view model is set before InitializeComponent, so bindings created while the XAML
            // loads find it.
            DataContext = new OptionsClientGeneralVM();
            InitializeComponent();
        }
    }

    class OptionsClientGeneralVM : OptionsPageVM
    {
        OptionsValue<bool> _runOnStartup;
        OptionsValue<ushort> _firstDayOfMonth;
        OptionsValue<ByteUnitsSystem> _byteUnitsSystem;

        public List<ByteUnitsSystem> ByteUnitsSystems { get; }

        public OptionsClientGeneralVM()
        {
            _runOnStartup = RegisterValue(GeneralSettings.Default.RunOnStartup, (x) => GeneralSettings.Default.RunOnStartup = x);
            _firstDayOfMonth = RegisterValue(GeneralSettings.Default.FirstDayOfMonth, (ushort x) => GeneralSettings.Default.FirstDayOfMonth = x);
            _byteUnitsSystem = RegisterValue(GeneralSettings.Default.ByteUnitsSystem, (ByteUnitsSystem x) => GeneralSettings.Default.ByteUnitsSystem = x);
            // Every value of the enum is offered, in the order Enum.GetValues returns them, which
            // is by underlying value.
            ByteUnitsSystems = Enum.GetValues(typeof(ByteUnitsSystem)).Cast<ByteUnitsSystem>().ToList();
        }

        public bool RunOnStartup
        {
            get { return _runOnStartup.Value; }
            set { _runOnStartup.Value = value; }
        }

        public IEnumerable<ushort> FirstDaysOfMonthList
        {
            get
            {
                // Offers days 1 to 28 only, so the chosen day exists in every month, February
                // included.
                for(ushort i = 1; i <= 28; i++)
                {
                    yield return i;
                }
            }
        }

        public ushort FirstDayOfMonth
        {
            get { return _firstDayOfMonth.Value; }
            set { _firstDayOfMonth.Value = value; }
        }

        public ByteUnitsSystem ByteUnitsSystem
        {
            get { return _byteUnitsSystem.Value; }
            set { _byteUnitsSystem.Value = value; }
        }
    }
}
