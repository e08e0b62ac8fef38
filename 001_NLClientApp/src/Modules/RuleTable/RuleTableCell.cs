using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.RuleTable
{
    /// <summary>
    /// One cell of a rule table row: the row's rule for one direction, or none. Clicking a cell
    /// opens the inline editor on it (RuleEdCommands.OpenEditorCommand with the cell as parameter),
    /// which edits the rule or, for an empty cell, adds one of the row's type in the cell's
    /// direction.
    /// </summary>
    public class RuleTableCell : ViewModel
    {
        RuleVM _rule;

        public RuleTableCell(RuleTableRow row, RuleDir dir)
        {
            Row = row;
            Dir = dir;
        }

        public RuleTableRow Row { get; }

        public RuleDir Dir { get; }

        public RuleVM Rule
        {
            get => _rule;
            internal set => SetProperty(ref _rule, value);
        }
    }
}
