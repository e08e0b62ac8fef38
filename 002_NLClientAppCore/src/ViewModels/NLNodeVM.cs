/*
 * Wraps a traffic node model as a bindable view model that exposes totals, rates, close and
 * timeout state and rule information, and raises property-change notifications for the change
 * flags passed to OnUpdated. Rule handling goes through the client reached via the loader:
 * NodeFilters keeps the client's filters that a subclass's HasFilter accepts, FindRule searches
 * their rules, and SetLimitEnabled creates a filter and limit rule when none exist or updates the
 * one it finds. Compare orders nodes by a subclass hook, then by the chosen column with
 * tie-breakers, and finally by Id. Subclasses set Name and Icon and call Init to fill rule info.
 */
using NetLimiter.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace NLClientApp.Core.ViewModels
{
    public abstract class NLNodeVM : ViewModel, INodeWithFilter
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards; protected so subclasses can read
        /// the model directly.
        /// </summary>
        protected NLNode _model;
        /// <summary>
        /// Built in the constructor around this node but left empty until InitRules runs.
        /// </summary>
        private NLNodeRuleInfo _ruleInfo;
        private ActivityLoader _loader;

        public NLNodeRuleInfo RuleInfo => _ruleInfo;

        public NLNode Model => _model;

        public double TotalIn => Model.Transferred.In;

        public double TotalOut => Model.Transferred.Out;

        public double RateIn => Model.TransferRate.In;

        public double RateOut => Model.TransferRate.Out;

        public bool IsTotalInTimeout => Model.IsTotalInTimeout;

        public bool IsTotalOutTimeout => Model.IsTotalOutTimeout;

        public virtual String Name
        {
            get;
            protected set;
        }
        public virtual Object Icon
        {
            get;
            protected set;
        }

        public ulong Id => Model.Id;

        public virtual ulong ParentId => Model.ParentId;

        public bool IsClosed => _model.IsClosed;

        /// <summary>
        /// Cached event args shared by every instance, so each notification reuses one object
        /// instead of allocating a new one.
        /// </summary>
        public static readonly PropertyChangedEventArgs TotalInChangeArgs = new PropertyChangedEventArgs(nameof(TotalIn));
        public static readonly PropertyChangedEventArgs TotalOutChangeArgs = new PropertyChangedEventArgs(nameof(TotalOut));
        public static readonly PropertyChangedEventArgs RateInChangeArgs = new PropertyChangedEventArgs(nameof(RateIn));
        public static readonly PropertyChangedEventArgs RateOutChangeArgs = new PropertyChangedEventArgs(nameof(RateOut));
        public static readonly PropertyChangedEventArgs NameChangeArgs = new PropertyChangedEventArgs(nameof(Name));
        public static readonly PropertyChangedEventArgs IconChangeArgs = new PropertyChangedEventArgs(nameof(Icon));
        public static readonly PropertyChangedEventArgs RuleInfoChangeArgs = new PropertyChangedEventArgs(nameof(RuleInfo));
        public static readonly PropertyChangedEventArgs IsClosedChangeArgs = new PropertyChangedEventArgs(nameof(IsClosed));

        public static readonly PropertyChangedEventArgs IsTotalInTimeoutChangeArgs = new PropertyChangedEventArgs(nameof(IsTotalInTimeout));
        public static readonly PropertyChangedEventArgs IsTotalOutTimeoutChangeArgs = new PropertyChangedEventArgs(nameof(IsTotalOutTimeout));

        public ActivityLoader Loader => _loader;

        /// <summary>
        /// Rejects a null loader or model. The rule info is only created here, so a subclass must
        /// call Init or InitRules before the limit, priority or status values mean anything.
        /// </summary>
        internal NLNodeVM(ActivityLoader loader, NLNode model)
        {
            if (loader == null)
                throw new ArgumentNullException("loader");
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            _loader = loader;
            _model = model;
            _ruleInfo = new NLNodeRuleInfo(this);            
        }
        /// <summary>
        /// Each flag is tested on its own, so a combined value raises one notification per set flag
        /// in this fixed order. Name, Icon and RuleInfo are never raised from here.
        /// </summary>
        public void OnUpdated(NLNodeChangeFlags flags)
        {
            if (flags.HasFlag(NLNodeChangeFlags.TotalIn))
                OnPropertyChanged(TotalInChangeArgs);
            if (flags.HasFlag(NLNodeChangeFlags.TotalOut))
                OnPropertyChanged(TotalOutChangeArgs);
            if (flags.HasFlag(NLNodeChangeFlags.RateIn))
                OnPropertyChanged(RateInChangeArgs);
            if (flags.HasFlag(NLNodeChangeFlags.RateOut))
                OnPropertyChanged(RateOutChangeArgs);
            if (flags.HasFlag(NLNodeChangeFlags.IsClosed))
                OnPropertyChanged(IsClosedChangeArgs);

            if (flags.HasFlag(NLNodeChangeFlags.IsTotalInTimeout))
                OnPropertyChanged(IsTotalInTimeoutChangeArgs);
            if (flags.HasFlag(NLNodeChangeFlags.IsTotalOutTimeout))
                OnPropertyChanged(IsTotalOutTimeoutChangeArgs);
        }
        /// <summary>
        /// Public so it can be run again when rules change; the RuleInfo notification follows Init
        /// so bindings reread the refreshed values.
        /// </summary>
        public void InitRules()
        {
            _ruleInfo.Init();
            OnPropertyChanged(RuleInfoChangeArgs);
        }
        protected void Init()
        {
            InitRules();
        }

        public NLClientVM Client => this.Loader.Client;

        /// <summary>
        /// The base accepts no filter, so NodeFilters is empty unless a subclass overrides this.
        /// </summary>
        public virtual bool HasFilter(FilterVM flt)
        {
            return false;
        }
        /// <summary>
        /// The base returns null; subclasses whose nodes can carry limits override it to build a
        /// filter for the node.
        /// </summary>
        public virtual FilterVM CreateNodeFilter()
        {
            return null;
        }
        public virtual IEnumerable<FilterVM> NodeFilters
        {
            // A deferred query, re-run against the client's current filter list each time it is
            // enumerated.
            get => this.Client.Filters.Where(flt => HasFilter(flt));
        }

        /// <summary>
        /// Ensures a filter exists for the node, then either adds a new limit rule in the given
        /// direction or flips the enabled state of the existing one.
        /// </summary>
        public void SetLimitEnabled(RuleDir dir, bool enabled)
        {
            // Only the first matching filter is used as the target for a new rule.
            var flt = this.NodeFilters.FirstOrDefault();
            if (flt == null)
            {
                flt = CreateNodeFilter();
                // The filter is added to the client model and the returned model is wrapped, so
                // its Id is the one used when the rule is added below.
                flt = FilterVM.Create(this.Client, this.Client.Model.AddFilter(flt.Model));
            }

            // Searches every node filter, not only the one just chosen, so an existing rule on
            // another matching filter is updated rather than duplicated.
            var limit = this.FindRule<LimitRuleVM>(dir);
            if (limit == null)
            {
                // The new rule starts from the rule info's current limit for that direction; a
                // zero limit is replaced by 50 * 1024 = 51200.
                var lrvm = new LimitRule(dir, dir == RuleDir.In ? _ruleInfo.InLimit : _ruleInfo.OutLimit);
                if (lrvm.LimitSize == 0)
                    lrvm.LimitSize = 50 * 1024;
                lrvm.IsEnabled = enabled;
                this.Client.Model.AddRule(flt.Model.Id, lrvm);
            }
            else
            {
                // Only the enabled state changes; the rule's existing limit size is kept and the
                // change is sent with UpdateRule.
                limit.Model.IsEnabled = enabled;
                this.Client.Model.UpdateRule(limit.Model);
            }
        }

        public TRule FindRule<TRule>(RuleDir dir)
        {
            // Flattens the rules of all node filters in filter order, then rule order, and returns
            // the first of type TRule in the direction, or default(TRule) if none match. The cast
            // goes through object because TRule has no constraint.
            return (from flt in this.NodeFilters
                    from rule in flt.Rules
                    where rule is TRule && rule.Dir == dir
                    select (TRule)(object)rule).FirstOrDefault();
        }

        /// <summary>
        /// Reads the current enabled state for the direction from RuleInfo and applies its inverse.
        /// Any exception is shown to the user with UIHelper.ShowError instead of being rethrown.
        /// </summary>
        public void ToggleLimit(RuleDir dir)
        {
            try
            {
                var ilEnabled = dir == RuleDir.In ? RuleInfo.IsInLimitEnabled : RuleInfo.IsOutLimitEnabled;

                this.SetLimitEnabled(dir, !ilEnabled);
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(null, ex);
            }
        }

        /// <summary>
        /// Returning 0 lets Compare fall through to the column comparison.
        /// </summary>
        protected virtual int CompareTo(NLNodeVM other, NLNodeCompareContext compareContext)
        {
            return 0;
        }

        public static int Compare(NLNodeVM node1, NLNodeVM node2, NLNodeCompareContext compareContext)
        {
            // A null first node returns -1 even when the second is also null.
            if (node1 == null)
                return -1;
            if (node2 == null)
                return 1;

            int res = node1.CompareTo(node2, compareContext);
            // The column comparison runs only when the subclass hook reports a tie.
            if (res == 0)
                switch (compareContext.CompareType)
                {
                    case NLNodeCompareType.Name:
                        // Nodes without a name sort before named ones.
                        if (node1.Name == null)
                            return -1;
                        if (node2.Name == null)
                            return 1;
                        res = node1.Name.CompareTo(node2.Name);
                        break;
                    case NLNodeCompareType.TotalIn:
                        res = node1.Model.Transferred.In.CompareTo(node2.Model.Transferred.In);
                        // Equal totals fall back to the last tick time in the same direction, so
                        // of two nodes with 1000 in, the one with the earlier tick comes first.
                        if (res == 0)
                            res = node1.Model.LastTickTimeIn.CompareTo(node2.Model.LastTickTimeIn);
                        break;
                    case NLNodeCompareType.TotalOut:
                        res = node1.Model.Transferred.Out.CompareTo(node2.Model.Transferred.Out);
                        if (res == 0)
                            res = node1.Model.LastTickTimeOut.CompareTo(node2.Model.LastTickTimeOut);
                        break;
                    case NLNodeCompareType.RateIn:
                        res = node1.Model.TransferRate.In.CompareTo(node2.Model.TransferRate.In);
                        if (res == 0)
                            res = node1.Model.LastTickTimeIn.CompareTo(node2.Model.LastTickTimeIn);
                        break;
                    case NLNodeCompareType.RateOut:
                        res = node1.Model.TransferRate.Out.CompareTo(node2.Model.TransferRate.Out);
                        if (res == 0)
                            res = node1.Model.LastTickTimeOut.CompareTo(node2.Model.LastTickTimeOut);
                        break;
                    case NLNodeCompareType.LimitIn:
                        // Bool comparison puts false before true, so disabled limits sort before
                        // enabled ones, and equal states then sort by limit value.
                        res = node1.RuleInfo.IsInLimitEnabled.CompareTo(node2.RuleInfo.IsInLimitEnabled);
                        if (res == 0)
                            res = node1.RuleInfo.InLimit.CompareTo(node2.RuleInfo.InLimit);
                        break;
                    case NLNodeCompareType.LimitOut:
                        res = node1.RuleInfo.IsOutLimitEnabled.CompareTo(node2.RuleInfo.IsOutLimitEnabled);
                        if (res == 0)
                            res = node1.RuleInfo.OutLimit.CompareTo(node2.RuleInfo.OutLimit);
                        break;
                    case NLNodeCompareType.FwIn:
                        res = node1.RuleInfo.InFwa.CompareTo(node2.RuleInfo.InFwa);
                        if (res == 0)
                            res = node1.Name.CompareTo(node2.Name);
                        break;
                    case NLNodeCompareType.FwOut:
                        res = node1.RuleInfo.OutFwa.CompareTo(node2.RuleInfo.OutFwa);
                        if (res == 0)
                            res = node1.Name.CompareTo(node2.Name);
                        break;
                    case NLNodeCompareType.Priority:
                        res = node1.RuleInfo.Priority.CompareTo(node2.RuleInfo.Priority);
                        break;
                    case NLNodeCompareType.Status:
                        res = node1.RuleInfo.RuleCount.CompareTo(node2.RuleInfo.RuleCount);
                        if (res == 0)
                            res = node1.Name.CompareTo(node2.Name);
                        break;
                }

            // A final Id tie-break, so nodes equal on the column still get a fixed order, e.g. Id
            // 5 before Id 9.
            if (res == 0)
                res = node1.Model.Id.CompareTo(node2.Model.Id);
            return res;
        }
        /// <summary>
        /// True only for the total and rate columns; Name, the limit, firewall, priority and status
        /// columns all return false.
        /// </summary>
        public static bool IsAutosorted(NLNodeCompareType compareType)
        {
            switch (compareType)
            {
                case NLNodeCompareType.TotalIn:
                case NLNodeCompareType.TotalOut:
                case NLNodeCompareType.RateIn:
                case NLNodeCompareType.RateOut:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Does nothing in the base; being internal virtual, only subclasses in this assembly can
        /// override it.
        /// </summary>
        internal virtual void OnRemoved()
        {
        }
    }
}
