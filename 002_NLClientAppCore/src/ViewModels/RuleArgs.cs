/*
 * Event data that holds a rule's old and new view models. Either one may be null, and both default
 * to null.
 */
using System;

namespace NLClientApp.Core.ViewModels
{
    public class RuleArgs : EventArgs
    {
        public RuleVM RuleOld { get; set; }
        public RuleVM RuleNew { get; set; }

        public RuleArgs(RuleVM ruleOld = null, RuleVM ruleNew = null)
        {
            RuleOld = ruleOld;
            RuleNew = ruleNew;
        }
    }
}
