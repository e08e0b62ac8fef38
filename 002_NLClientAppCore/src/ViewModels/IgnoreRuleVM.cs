using System;
using CoreLib;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    using MarkupExtensions;

    /// <summary>
    /// Rule that keeps a filter's traffic out of the data counting, out of the limits, or both.
    /// The direction can be edited.
    /// </summary>
    public class IgnoreRuleVM : RuleVM
    {
        public new IgnoreRule Model => (IgnoreRule)_model;

        public IgnoreRuleVM(IgnoreRule model, FilterVM filter = null)
            : base(model, filter)
        {
        }

        public override bool IsDirEditable => true;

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

        public bool IgnoreData
        {
            get { return Model.IgnoreData; }
            set
            {
                if (Model.IgnoreData != value)
                {
                    Model.IgnoreData = value;
                    OnPropertyChanged(nameof(IgnoreData));
                }
            }
        }

        public bool IgnoreLimit
        {
            get { return Model.IgnoreLimit; }
            set
            {
                if (Model.IgnoreLimit != value)
                {
                    Model.IgnoreLimit = value;
                    OnPropertyChanged(nameof(IgnoreLimit));
                }
            }
        }

        /// <summary>
        /// Rules compare by the two flags, data first: "00", "01", "10" or "11".
        /// </summary>
        public override string ValueCompareKey => (IgnoreData ? "1" : "0") + (IgnoreLimit ? "1" : "0");

        public override string ShortDescription => $"Dir-{RuleDirToString.Convert(_model.Dir)}: Ignore: {RuleValueToString.Convert(Model, false)} for {Filter.Name}";

        public override RuleVM Clone()
        {
            // A deep copy, so edits to the clone leave this rule untouched; the filter is shared.
            return new IgnoreRuleVM(ObjectCloner.BinaryClone(Model), Filter);
        }
    }
}
