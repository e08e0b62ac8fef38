using System;

using NetLimiter.Service;

using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.Quotas
{
    /// <summary>
    /// One row of the quota list: a quota rule and the last state the service reported for it.
    /// </summary>
    public class QuotasItemVM : ViewModel
    {
        QuotaRuleVM _rule;
        long _total;
        bool _isOverflow;

        public QuotasItemVM(QuotaRuleVM rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule));

            _rule = rule;
        }

        public QuotaRuleVM Rule => _rule;

        public string RuleId => _rule.Model.Id;

        /// <summary>
        /// Set by the refresh for every row before the loaded states are matched; rows still
        /// marked afterwards have no state any more and are dropped.
        /// </summary>
        public bool ToBeRemoved { get; set; }

        public string Name => _rule.Filter?.Name;

        public long Quota => _rule.Quota;

        public long Total => _total;

        /// <summary>
        /// The bytes left before the quota overflows; 0 once it has.
        /// </summary>
        public long Remaining => Math.Max(0, Quota - _total);

        /// <summary>
        /// How much of the quota is used, 0 to 100.
        /// </summary>
        public double Percent => Quota > 0 ? Math.Min(100.0, _total * 100.0 / Quota) : 0;

        public bool IsOverflow => _isOverflow;

        public void Update(QuotaState state)
        {
            if (state == null)
                return;

            if (SetProperty(ref _total, state.Total, nameof(Total)))
            {
                OnPropertyChanged(nameof(Remaining));
                OnPropertyChanged(nameof(Percent));
            }
            SetProperty(ref _isOverflow, state.IsOverflow, nameof(IsOverflow));
        }

        /// <summary>
        /// The rule was changed (a new view model of the same rule id); everything read from it
        /// is raised again.
        /// </summary>
        public void Update(QuotaRuleVM rule)
        {
            if (rule == null)
                return;

            _rule = rule;
            OnPropertyChanged(nameof(Rule));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Quota));
            OnPropertyChanged(nameof(Remaining));
            OnPropertyChanged(nameof(Percent));
        }
    }
}
