/*
 * Rule view model for a QuotaRule. Its direction, byte quota and alert options are properties that
 * write straight to the model, and each raises PropertyChanged only when the value differs. The
 * direction is editable and actions are shown. The state text reports an overflow only while the
 * rule is active and its model is flagged as overflowed; otherwise it falls back to the base
 * state. Clone wraps a cloned model but keeps the same filter view model.
 */
using System;
using System.Text;

namespace NLClientApp.Core.ViewModels
{
    using NLClientApp.Core.MarkupExtensions;
    using NetLimiter.Service;

    public class QuotaRuleVM : RuleVM
    {
        public new QuotaRule Model => (QuotaRule)_model;

        public override bool IsDirEditable => true;

        public QuotaRuleVM(QuotaRule model, FilterVM filter = null) : base(model, filter) { }

        public override RuleDir Dir
        {
            get { return Model.Dir; }
            set
            {
                if (Model.Dir != value)
                {
                    Model.Dir = value;
                    OnPropertyChanged(nameof(Dir));
                }
            }
        }

        public long Quota
        {
            get { return Model.Quota; }
            set
            {
                if (Model.Quota != value)
                {
                    Model.Quota = value;
                    OnPropertyChanged(nameof(Quota));
                }
            }
        }

        public override string ValueCompareKey => Model.Quota.ToString();

        /// <summary>
        /// The quota appears as a raw byte count with no unit scaling, for example "Quota: 1048576
        /// B".
        /// </summary>
        public override string ShortDescription => $"Dir-{RuleDirToString.Convert(_model.Dir)}: Quota: {Quota} B for {Filter.Name}";

        public bool RunActions
        {
            get { return Model.RunActions; }
            set
            {
                if (Model.RunActions != value)
                {
                    Model.RunActions = value;
                    OnPropertyChanged(nameof(RunActions));
                }
            }
        }
        public bool ShowAlertWindow
        {
            get { return Model.ShowAlertWindow; }
            set
            {
                if (Model.ShowAlertWindow != value)
                {
                    Model.ShowAlertWindow = value;
                    OnPropertyChanged(nameof(ShowAlertWindow));
                }
            }
        }

        public override string StateStr
        {
            get
            {
                // An inactive rule whose model is overflowed still shows the base state.
                if (IsActive && Model.IsOverflow)
                {
                    return LangExtension.GetString(nameof(LangEnum.RuleStateQuotaOverflowed));
                }

                return base.StateStr;
            }
        }

        /// <summary>
        /// Read-only, and no change notification is raised here when the model's overflow flag
        /// changes.
        /// </summary>
        public bool IsOverflow => Model.IsOverflow;

        public override bool ShowActions => true;

        public override RuleVM Clone()
        {
            var newModel = CoreLib.ObjectCloner.BinaryClone(Model);
            return new QuotaRuleVM(newModel, Filter);
        }
    }
}
