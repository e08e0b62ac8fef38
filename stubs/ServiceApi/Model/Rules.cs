// Stand-in for the service client API library (rules and their time conditions), written from
// its callers in 00*/src.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetLimiter.Service
{
    public enum RuleDir
    {
        In,
        Out,
        Both
    }

    public enum RuleState
    {
        Active,
        Inactive,
        Disabled
    }

    public enum FwAction
    {
        None,
        Undefined,
        NotSpecified,
        Allow,
        Deny,
        Ask,
        Block,
        Drop,
        DropIfProcNull,
        Pass,
        Limit
    }

    public enum FlowPriority
    {
        None,
        Disabled,
        Low,
        Normal,
        High,
        Critical
    }

    public enum RuleConditionAction
    {
        Matched,
        Start,
        Stop
    }

    public enum TimeConditionType
    {
        Ever,
        TimeSpan,
        Once,
        Days,
        Weekly,
        DayOfMonth,
        Date,
        Till
    }

    /// <summary>
    /// Something a rule checks before it acts (the base of its conditions).
    /// </summary>
    [Serializable]
    public abstract class RuleCondition
    {
        public RuleConditionAction Action { get; set; }

        public virtual RuleCondition Clone()
        {
            return (RuleCondition)MemberwiseClone();
        }

        internal virtual bool HasSameValues(RuleCondition other)
        {
            return other != null && other.GetType() == GetType() && other.Action == Action;
        }
    }

    /// <summary>
    /// A condition that fires its action at a time: once, on some weekdays, on a day of the
    /// month, until a moment, and so on.
    /// </summary>
    [Serializable]
    public class TimeCondition : RuleCondition
    {
        public TimeCondition()
        {
            Days = new List<DayOfWeek>();
            Time = DateTime.UtcNow;
            DayOfMonth = 1;
        }

        public TimeConditionType TimeConditionType { get; set; }

        public List<DayOfWeek> Days { get; set; }

        /// <summary>UTC.</summary>
        public DateTime Time { get; set; }

        public int DayOfMonth { get; set; }

        public override RuleCondition Clone()
        {
            var res = (TimeCondition)base.Clone();
            res.Days = Days == null ? null : new List<DayOfWeek>(Days);
            return res;
        }

        internal override bool HasSameValues(RuleCondition other)
        {
            var o = other as TimeCondition;
            return base.HasSameValues(other) && o.TimeConditionType == TimeConditionType && o.Time == Time
                && o.DayOfMonth == DayOfMonth && Rule.SameItems(o.Days, Days);
        }
    }

    /// <summary>
    /// The base of the rules a filter holds. Id and InternalId are given by the service when
    /// the rule is stored; InternalId 0 means not stored yet.
    /// </summary>
    [Serializable]
    public abstract class Rule
    {
        public const int MaxRuleWeight = 100;

        protected Rule(RuleDir dir)
        {
            Dir = dir;
            IsEnabled = true;
            Conditions = new List<RuleCondition>();
            CreatedTime = DateTime.UtcNow;
            UpdatedTime = CreatedTime;
        }

        public string Id { get; set; }

        public uint InternalId { get; set; }

        public RuleDir Dir { get; set; }

        /// <summary>0 means the filter's effective weight.</summary>
        public int Weight { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>Set by the service: the rule is enabled and its conditions let it act now.</summary>
        public bool IsActive { get; set; }

        public RuleState State
        {
            get
            {
                if (!IsEnabled)
                    return RuleState.Disabled;
                return IsActive ? RuleState.Active : RuleState.Inactive;
            }
        }

        /// <summary>UTC.</summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>UTC.</summary>
        public DateTime UpdatedTime { get; set; }

        public List<RuleCondition> Conditions { get; set; }

        /// <summary>A deep copy, conditions included.</summary>
        public virtual Rule Clone()
        {
            var res = (Rule)MemberwiseClone();
            res.Conditions = Conditions == null ? null : Conditions.Select(x => x.Clone()).ToList();
            return res;
        }

        /// <summary>
        /// True when other is a rule of the same type holding the same values, as an unchanged
        /// clone of this rule does.
        /// </summary>
        public bool IsCloneOf(Rule other)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            if (other.Id != Id || other.InternalId != InternalId || other.Dir != Dir || other.Weight != Weight
                || other.IsEnabled != IsEnabled || other.IsActive != IsActive
                || other.CreatedTime != CreatedTime || other.UpdatedTime != UpdatedTime)
                return false;
            if (Conditions == null || other.Conditions == null)
            {
                if (Conditions != other.Conditions)
                    return false;
            }
            else if (Conditions.Count != other.Conditions.Count
                || Conditions.Where((x, i) => !x.HasSameValues(other.Conditions[i])).Any())
            {
                return false;
            }
            return HasSameValues(other);
        }

        /// <summary>Compares the values of a rule type; other has this rule's type.</summary>
        protected virtual bool HasSameValues(Rule other)
        {
            return true;
        }

        internal static bool SameItems<T>(List<T> a, List<T> b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }
    }

    [Serializable]
    public class LimitRule : Rule
    {
        public LimitRule(RuleDir dir, long limitBytesPerSec)
            : base(dir)
        {
            LimitSize = checked((uint)limitBytesPerSec);
        }

        /// <summary>Bytes per second.</summary>
        public uint LimitSize { get; set; }

        protected override bool HasSameValues(Rule other)
        {
            return ((LimitRule)other).LimitSize == LimitSize;
        }
    }

    [Serializable]
    public class FwRule : Rule
    {
        public FwRule(RuleDir dir, FwAction action)
            : base(dir)
        {
            Action = action;
        }

        public FwAction Action { get; set; }

        protected override bool HasSameValues(Rule other)
        {
            return ((FwRule)other).Action == Action;
        }
    }

    [Serializable]
    public class PriorityRule : Rule
    {
        public PriorityRule(FlowPriority priority)
            : base(RuleDir.Both)
        {
            Priority = priority;
        }

        public FlowPriority Priority { get; set; }

        protected override bool HasSameValues(Rule other)
        {
            return ((PriorityRule)other).Priority == Priority;
        }
    }

    [Serializable]
    public class QuotaRule : Rule
    {
        public QuotaRule(RuleDir dir, long quotaBytes)
            : base(dir)
        {
            Quota = quotaBytes;
            OnOverflowRules = new List<string>();
            ShowAlertWindow = true;
        }

        /// <summary>Bytes.</summary>
        public long Quota { get; set; }

        /// <summary>Ids of the rules enabled when the quota overflows.</summary>
        public List<string> OnOverflowRules { get; set; }

        /// <summary>Set by the service.</summary>
        public bool IsOverflow { get; set; }

        public bool ShowAlertWindow { get; set; }

        public bool RunActions { get; set; }

        public bool IsAnswered { get; set; }

        public override Rule Clone()
        {
            var res = (QuotaRule)base.Clone();
            res.OnOverflowRules = OnOverflowRules == null ? null : new List<string>(OnOverflowRules);
            return res;
        }

        protected override bool HasSameValues(Rule other)
        {
            var o = (QuotaRule)other;
            return o.Quota == Quota && o.IsOverflow == IsOverflow && o.ShowAlertWindow == ShowAlertWindow
                && o.RunActions == RunActions && o.IsAnswered == IsAnswered && SameItems(o.OnOverflowRules, OnOverflowRules);
        }
    }

    [Serializable]
    public class IgnoreRule : Rule
    {
        public IgnoreRule(RuleDir dir)
            : base(dir)
        {
            IgnoreData = true;
            IgnoreLimit = true;
        }

        public bool IgnoreData { get; set; }

        public bool IgnoreLimit { get; set; }

        protected override bool HasSameValues(Rule other)
        {
            var o = (IgnoreRule)other;
            return o.IgnoreData == IgnoreData && o.IgnoreLimit == IgnoreLimit;
        }
    }
}
