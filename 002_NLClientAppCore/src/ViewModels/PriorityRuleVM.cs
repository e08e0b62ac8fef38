/*
 * Rule view model for a PriorityRule. It exposes the priority with change notification and reports
 * the direction as not editable.
 */
using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;
using System;
using System.Text;

namespace NLClientApp.Core.ViewModels
{
    public class PriorityRuleVM : RuleVM
    {
        public new PriorityRule Model => (PriorityRule)_model;

        public override bool IsDirEditable => false;

        public PriorityRuleVM(PriorityRule model, FilterVM filter = null) : base(model, filter) { }

        public FlowPriority Priority
        {
            get { return Model.Priority; }
            set
            {
                // Notifies only on a real change, so setting the same priority raises no
                // PropertyChanged event.
                if (Model.Priority != value)
                {
                    Model.Priority = value;
                    OnPropertyChanged(nameof(Priority));
                }
            }
        }

        public override RuleVM Clone()
        {
            // The new view model wraps a cloned model but reuses the same filter view model.
            var newModel = CoreLib.ObjectCloner.BinaryClone<PriorityRule>(Model);
            return new PriorityRuleVM(newModel, Filter);
        }

        /// <summary>
        /// Rules are compared by the text form of their priority.
        /// </summary>
        public override string ValueCompareKey => Model.Priority.ToString();

        public override string ShortDescription => $"Dir-{RuleDirToString.Convert(_model.Dir)}: Priority: {Priority} for {Filter.Name}";
    }
}
