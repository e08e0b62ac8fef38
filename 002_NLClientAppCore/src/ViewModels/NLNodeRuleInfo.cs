/*
 * Summarizes the rules attached to one activity node's filters into flags and values for display.
 * Init flattens the rules of every filter in the node's NodeFilters, sets the counts and the
 * priority, then builds a new DirectionData for each direction through GetDirectionData, which
 * uses Pick to choose the rule of each kind. Until Init runs, all values keep their defaults. Init
 * replaces InData and OutData rather than changing them, so a DirectionData read earlier keeps the
 * old values. Init must be called again after the node's rules change.
 */
using System.Collections.Generic;
using System.Linq;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Summary of the rules on the filters of one activity node, rebuilt by Init. Where a node has
    /// several rules of a kind, the one shown is the active one, then the enabled one, then the one
    /// with the highest weight; a value is "simple" when it comes from the only rule of its kind
    /// and that rule has no time conditions. A rule for both directions counts for each.
    /// </summary>
    public class NLNodeRuleInfo
    {
        /// <summary>
        /// Only Init reads the node; the constructor just stores it.
        /// </summary>
        private readonly NLNodeVM _node;

        /// <summary>
        /// The rules of one direction.
        /// </summary>
        public class DirectionData
        {
            public bool HasLimit { get; internal set; }
            public uint Limit { get; internal set; }
            public bool IsLimitEnabled { get; internal set; }
            public bool IsLimitSimple { get; internal set; }

            public bool HasActiveFwRule { get; internal set; }
            /// <summary>
            /// Without a firewall rule in the direction, Fwa stays Undefined, and Limit and Quota
            /// stay zero, with their Has flags false.
            /// </summary>
            public FwAction Fwa { get; internal set; } = FwAction.Undefined;
            public bool IsFwaSimple { get; internal set; }

            public bool HasQuotaRule { get; internal set; }
            public bool HasActiveQuotaRule { get; internal set; }
            public long Quota { get; internal set; }
        }

        public NLNodeRuleInfo(NLNodeVM node)
        {
            _node = node;
        }

        /// <summary>
        /// These start as empty objects so that reads before Init see defaults instead of null.
        /// </summary>
        public DirectionData InData { get; private set; } = new DirectionData();
        public DirectionData OutData { get; private set; } = new DirectionData();

        public int RuleCount { get; private set; }
        public bool HasRules => RuleCount > 0;
        public bool HasActiveRule { get; private set; }

        public bool HasPriRule { get; private set; }
        public bool HasActivePriRule { get; private set; }
        public FlowPriority Priority { get; private set; }

        public bool HasInLimit => InData.HasLimit;
        public bool HasOutLimit => OutData.HasLimit;
        public uint InLimit => InData.Limit;
        public uint OutLimit => OutData.Limit;
        public bool IsInLimitEnabled => InData.IsLimitEnabled;
        public bool IsOutLimitEnabled => OutData.IsLimitEnabled;
        public bool IsInLimitSimple => InData.IsLimitSimple;
        public bool IsOutLimitSimple => OutData.IsLimitSimple;

        public FwAction InFwa => InData.Fwa;
        public FwAction OutFwa => OutData.Fwa;
        public bool IsInFwaSimple => InData.IsFwaSimple;
        public bool IsOutFwaSimple => OutData.IsFwaSimple;
        public bool HasActiveInFwRule => InData.HasActiveFwRule;
        public bool HasActiveOutFwRule => OutData.HasActiveFwRule;

        public long InQuota => InData.Quota;
        public long OutQuota => OutData.Quota;
        public bool HasInQuotaRule => InData.HasQuotaRule;
        public bool HasOutQuotaRule => OutData.HasQuotaRule;
        public bool HasActiveInQuotaRule => InData.HasActiveQuotaRule;
        public bool HasActiveOutQuotaRule => OutData.HasActiveQuotaRule;

        /// <summary>
        /// Reads the rules of the node's filters again.
        /// </summary>
        public void Init()
        {
            // A node with no filters or no rules gives an empty list: RuleCount is 0 and every
            // kind is left at its default.
            var rules = _node.NodeFilters.SelectMany(x => x.Rules).ToList();

            RuleCount = rules.Count;
            HasActiveRule = rules.Any(x => x.IsActive);

            var priRules = rules.OfType<PriorityRuleVM>().ToList();
            var pri = Pick(priRules);
            HasPriRule = pri != null;
            HasActivePriRule = priRules.Any(x => x.IsActive);
            // With no priority rule, Priority is None and HasPriRule is false.
            Priority = pri != null ? pri.Priority : FlowPriority.None;

            InData = GetDirectionData(rules, RuleDir.In);
            OutData = GetDirectionData(rules, RuleDir.Out);
        }

        private static DirectionData GetDirectionData(List<RuleVM> rules, RuleDir dir)
        {
            var res = new DirectionData();
            // For example, a Both limit rule of 100 shows as 100 in both InData and OutData.
            var dirRules = rules.Where(x => x.Dir == dir || x.Dir == RuleDir.Both).ToList();

            var limits = dirRules.OfType<LimitRuleVM>().ToList();
            var limit = Pick(limits);
            if (limit != null)
            {
                res.HasLimit = true;
                res.Limit = limit.Limit;
                res.IsLimitEnabled = limit.IsEnabled;
                // For example, an active limit of 50 and an enabled but inactive limit of 80 give
                // Limit 50 and IsLimitSimple false, since there are two limit rules.
                res.IsLimitSimple = limits.Count == 1 && limit.IsSimple;
            }

            var fwRules = dirRules.OfType<FwRuleVM>().ToList();
            var fw = Pick(fwRules);
            if (fw != null)
            {
                // Pick puts active rules first, so this is true exactly when the picked rule is
                // active.
                res.HasActiveFwRule = fwRules.Any(x => x.IsActive);
                res.Fwa = fw.Action;
                res.IsFwaSimple = fwRules.Count == 1 && fw.IsSimple;
            }

            var quotas = dirRules.OfType<QuotaRuleVM>().ToList();
            var quota = Pick(quotas);
            if (quota != null)
            {
                res.HasQuotaRule = true;
                // As with the firewall rule, this matches whether the picked quota rule is active.
                res.HasActiveQuotaRule = quotas.Any(x => x.IsActive);
                res.Quota = quota.Quota;
            }

            return res;
        }

        /// <summary>
        /// Descending order on a bool puts true first. LINQ ordering is stable, so full ties keep
        /// list order: filter order, then rule order. An empty list gives null.
        /// </summary>
        private static T Pick<T>(List<T> rules) where T : RuleVM
        {
            return rules
                .OrderByDescending(x => x.IsActive)
                .ThenByDescending(x => x.IsEnabled)
                .ThenByDescending(x => x.EffectiveWeight)
                .FirstOrDefault();
        }
    }
}
