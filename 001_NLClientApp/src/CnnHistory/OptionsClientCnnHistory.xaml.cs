/*
 * Builds the view model of the connection-history options page. It makes one check-box entry for
 * each CnnHistColumn value below ColumnNum, plus the auto-resize switch. Each one goes through
 * RegisterValue with its current value from CnnHistSettings.Default and a lambda that writes the
 * new value back there. The UserControl only sets that view model as its DataContext.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using NLClientApp.Core.Options;

namespace NLClientApp.CnnHistory
{
    /// <summary>
    /// Options page of the connection history: the columns shown and whether they keep their
    /// widths.
    /// </summary>
    public partial class OptionsClientCnnHistory : UserControl
    {
        public OptionsClientCnnHistory()
        {
            DataContext = new OptionsClientCnnHistoryVM();
            InitializeComponent();
        }
    }

    public class OptionsClientCnnHistoryVM : OptionsPageVM
    {
        private readonly OptionsValue<bool> _dontAutoResizeColumns;

        public List<CnnHistColumnOption> Columns { get; } = new List<CnnHistColumnOption>();

        public OptionsClientCnnHistoryVM()
        {
            CnnHistSettings settings = CnnHistSettings.Default;
            for (CnnHistColumn col = 0; col < CnnHistColumn.ColumnNum; col++)
            {
                // This copy is needed because the lambda below captures it, and a for-loop
                // variable such as col is one variable shared by every pass. Capturing col
                // directly would make every setter write to column ColumnNum.
                CnnHistColumn column = col;
                Columns.Add(new CnnHistColumnOption(CnnHistVM.GetColumnName(column), RegisterValue(settings.IsColumnVisible(column), x => settings.SetColumnVisible(column, x))));
            }
            _dontAutoResizeColumns = RegisterValue(settings.DontAutoResizeColumns, x => settings.DontAutoResizeColumns = x);
        }

        public bool DontAutoResizeColumns
        {
            get { return _dontAutoResizeColumns.Value; }
            set { _dontAutoResizeColumns.Value = value; }
        }
    }

    /// <summary>One column's check box on the options page.</summary>
    public class CnnHistColumnOption
    {
        private readonly OptionsValue<bool> _visible;

        public CnnHistColumnOption(string name, OptionsValue<bool> visible)
        {
            Name = name;
            _visible = visible;
        }

        public string Name { get; }

        public bool IsVisible
        {
            get { return _visible.Value; }
            set { _visible.Value = value; }
        }
    }
}
