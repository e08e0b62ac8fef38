/*
 * Carries the inline rule that an editor event added, updated or deleted; any may be null.
 */
using System;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineRuleEditorEventArgs : EventArgs
    {

        public InlineRuleVM AddedRule { get; set; }

        public InlineRuleVM UpdatedRule { get; set; }

        public InlineRuleVM DeletedRule { get; set; }

    }
}
