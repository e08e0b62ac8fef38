using System.Windows.Controls;

namespace NLClientApp.RuleEditor;

/// <summary>
/// Interaktionslogik für RuleEditorLimit.xaml
/// </summary>
public partial class RuleEditorLimit : UserControl {
    /// <summary>
    /// InitializeComponent must run first; until it does, the UnitSelector drop-down field is still
    /// null.
    /// </summary>
    public RuleEditorLimit() {
        InitializeComponent();
    }
}
