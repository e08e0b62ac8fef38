/*
 * Lets the inline editor toggle whether a rule ignores data and limits; each change to either flag
 * is written to the wrapped IgnoreRuleVM, enables the rule, saves it, notifies bindings and runs
 * the editor's close action.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineIgnoreRuleVM : InlineRuleVM
    {

        public IgnoreRuleVM Rule => base.Rule as IgnoreRuleVM;

        public bool IgnoreData
        {
            get { return Rule.IgnoreData; }
            set
            {
                // An unsaved rule passes even when the flag is unchanged, so ticking the value it
                // already holds still creates and stores it.
                if (Rule.IgnoreData != value || Rule.Model.InternalId == 0) // new rule
                {
                    Rule.IgnoreData = value;
                    Rule.IsEnabled = true; // always enable ignore rule
                    SaveRule();
                    OnPropertyChanged(nameof(IgnoreData));
                    Editor.CloseAction?.Invoke();
                }
            }
        }

        public bool IgnoreLimit
        {
            get { return Rule.IgnoreLimit; }
            set
            {
                if (Rule.IgnoreLimit != value || Rule.Model.InternalId == 0) // new rule
                {
                    Rule.IgnoreLimit = value;
                    // Enabling happens on every save, so turning a flag off still leaves the rule
                    // enabled.
                    Rule.IsEnabled = true; // always enable ignore rule
                    SaveRule();
                    OnPropertyChanged(nameof(IgnoreLimit));
                    Editor.CloseAction?.Invoke();
                }
            }
        }

        public InlineIgnoreRuleVM(InlineRuleEditorVM editor, IgnoreRuleVM ignoreRule, bool existing)
            : base(editor, ignoreRule, existing)
        {

        }




    }
}
