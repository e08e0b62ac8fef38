/*
 * Sets a firewall rule's action from the inline editor: a new value is written to the wrapped
 * FwRuleVM, the rule is enabled and saved, bindings are notified and the editor's close action
 * runs.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineFwRuleVM : InlineRuleVM
    {

        public FwRuleVM Rule => base.Rule as FwRuleVM;



        public FwAction FwAction
        {
            get { return Rule.Action; }
            set
            {
                // Also runs when the rule is unsaved, so choosing the action it already holds
                // still stores it.
                if (FwAction != value || Rule.Model.InternalId == 0) // new rule
                {
                    Rule.Action = value;
                    Rule.IsEnabled = true; // always enable FW rule
                    SaveRule();
                    OnPropertyChanged(nameof(FwAction));
                    Editor.CloseAction?.Invoke();
                }
            }
        }

        public InlineFwRuleVM(InlineRuleEditorVM editor, FwRuleVM rule, bool existing)
            : base(editor, rule, existing)
        {

        }




    }
}
