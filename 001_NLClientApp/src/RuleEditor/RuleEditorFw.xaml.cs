/*
 * WPF user control code-behind whose constructor only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.RuleEditor;

/// <summary>
/// Interaktionslogik für RuleEditorFw.xaml
/// </summary>
public partial class RuleEditorFw : UserControl {
    public RuleEditorFw() {
        // Loads the XAML markup; named elements stay unset until this runs.
        InitializeComponent();
    }
}
