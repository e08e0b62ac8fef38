/*
 * Sets a priority rule's level from the inline editor: a changed value, or any value on an unsaved
 * rule, is written to the wrapped PriorityRuleVM, saved, announced and followed by the editor's
 * close action.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlinePriRuleVM : InlineRuleVM
    {

        public PriorityRuleVM Rule => base.Rule as PriorityRuleVM;


        public FlowPriority Priority
        {
            get { return Rule.Priority; }
            set
            {
                if (Priority != value || Rule.Model.InternalId == 0) // new rule
                {
                    // Unlike the firewall and ignore editors, the rule's enabled state is left as
                    // it is.
                    Rule.Priority = value;
                    SaveRule();
                    OnPropertyChanged(nameof(Priority));
                    Editor.CloseAction?.Invoke();
                }
            }
        }

        public InlinePriRuleVM(InlineRuleEditorVM editor, PriorityRuleVM rule, bool existing)
            : base(editor, rule, existing)
        {

        }




    }
}
