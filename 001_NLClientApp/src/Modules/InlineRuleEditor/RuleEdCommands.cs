/*
 * Routed UI commands for opening the inline rule editor and the advanced rule editor.
 */
using System.Windows.Input;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public static class RuleEdCommands
    {
        public static RoutedUICommand OpenEditorCommand { get; } = new RoutedUICommand("Open editor", "OpenEditor", typeof(RuleEdCommands));
        /// <summary>
        /// This command is owned by InlineRuleEditorCtrl rather than by RuleEdCommands.
        /// </summary>
        public static RoutedUICommand OpenAdvEditorCommand { get; } = new RoutedUICommand("EditRule", "EditRule", typeof(InlineRuleEditorCtrl));
    }
}
