/*
 * Exposes a node's rule information to the view as a flat set of properties: limit, firewall,
 * priority and quota state for each direction. Every value is read live from `Node.Node.RuleInfo`,
 * so the view sees current rule data rather than a snapshot. The icon-state properties give null
 * when there is no rule, `"Active"` or `"Inactive"` otherwise, and the firewall and priority ones
 * add a suffix for the action or priority. The two limit-enabled setters do not store the assigned
 * value; they ask the underlying node to toggle the limit. `NLNodeCompareContext` carries the
 * options that node `CompareTo` overrides use when sorting.
 */
using System;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    public class ActivityNodeRuleInfoVM : ViewModel
    {
        ActivityNode _node;

        public ActivityNodeRuleInfoVM(ActivityNode node)
        {
            _node = node;
        }

        public ActivityNode Node => _node;

        /// <summary>
        /// Resolved through two hops on every access, so each dependent property reflects whatever
        /// rule info the node holds at that moment.
        /// </summary>
        public NLNodeRuleInfo RuleInfo => Node.Node.RuleInfo;
        public ActivityVM Activity => Node.Activity;


        /// <summary>
        /// Three states: null when there is no incoming limit, "Inactive" when one exists but is
        /// disabled, and "Active" otherwise.
        /// </summary>
        public string InLimitIconState
        {
            get
            {
                if (!RuleInfo.HasInLimit)
                    return null;

                if (!RuleInfo.IsInLimitEnabled)
                    return "Inactive";

                return "Active";
            }
        }
        public string OutLimitIconState
        {
            get
            {
                if (!RuleInfo.HasOutLimit)
                    return null;

                if (!RuleInfo.IsOutLimitEnabled)
                    return "Inactive";
                return "Active";
            }
        }

        /// <summary>
        /// The raw limit value is formatted by the node using the activity's unit settings for that
        /// direction.
        /// </summary>
        public string InLimit => Node.Convert(RuleInfo.InLimit, Activity.LimitInByteUnitsSettings);
        public string OutLimit => Node.Convert(RuleInfo.OutLimit, Activity.LimitOutByteUnitsSettings);
        public bool IsInLimitSimple => RuleInfo.IsInLimitSimple;
        public bool IsOutLimitSimple => RuleInfo.IsOutLimitSimple;
        public bool HasInLimit => RuleInfo.HasInLimit;
        public bool HasOutLimit => RuleInfo.HasOutLimit;

        public NLNodeRuleInfo.DirectionData InData => RuleInfo.InData;
        public NLNodeRuleInfo.DirectionData OutData => RuleInfo.OutData;

        /// <summary>
        /// A delegate is built and invoked on every read. The prefix comes from rule activity and
        /// the suffix from the action, so an active Allow gives "ActiveAllow". Any action other
        /// than Allow, Ask or Undefined falls to the default branch, so an inactive Block gives
        /// "InactiveDeny". Undefined gives null whether or not a rule is active.
        /// </summary>
        public string InFwIconState => new Func<string>(delegate ()
        {
            var res = RuleInfo.HasActiveInFwRule ? "Active" : "Inactive";
            switch (RuleInfo.InFwa)
            {
                case FwAction.Allow: res += "Allow"; break;
                case FwAction.Ask: res += "Ask"; break;
                case FwAction.Undefined: res = null; break;
                default: res += "Deny"; break;
            }
            return res;
        })();
        /// <summary>
        /// Same composition as `InFwIconState`, driven by the outgoing action and outgoing rule
        /// activity.
        /// </summary>
        public string OutFwIconState => new Func<string>(delegate ()
        {
            var res = RuleInfo.HasActiveOutFwRule ? "Active" : "Inactive";
            switch (RuleInfo.OutFwa)
            {
                case FwAction.Allow: res += "Allow"; break;
                case FwAction.Ask: res += "Ask"; break;
                case FwAction.Undefined: res = null; break;
                default: res += "Deny"; break;
            }
            return res;
        })();

        public FwAction InFwa => RuleInfo.InFwa;
        public FwAction OutFwa => RuleInfo.OutFwa;
        public bool IsInFwaSimple => RuleInfo.IsInFwaSimple;
        public bool IsOutFwaSimple => RuleInfo.IsOutFwaSimple;

        /// <summary>
        /// Reads the flag from the per-direction data, while the icon states use
        /// `RuleInfo.HasActiveInFwRule`.
        /// </summary>
        public bool HasActiveInFwRule => RuleInfo.InData.HasActiveFwRule;
        public bool HasActiveOutFwRule => RuleInfo.OutData.HasActiveFwRule;

        public FlowPriority Priority => RuleInfo.Priority;
        public bool HasPriRule => RuleInfo.HasPriRule;
        public bool HasActivePriRule => RuleInfo.HasActivePriRule;
        public bool PriInactive => RuleInfo.HasPriRule && !RuleInfo.HasActivePriRule;
        /// <summary>
        /// Null when there is no priority rule or the priority is not one of the four listed
        /// values. Otherwise the activity prefix is joined to the priority name, so an inactive
        /// High rule gives "InactiveHigh".
        /// </summary>
        public string PriIconState => new Func<string>(delegate ()
        {
            string res;
            if (RuleInfo.HasActivePriRule)
                res = "Active";
            else if (RuleInfo.HasPriRule)
                res = "Inactive";
            else
                return null;

            switch (RuleInfo.Priority)
            {
                case FlowPriority.High: res += "High"; break;
                case FlowPriority.Normal: res += "Normal"; break;
                case FlowPriority.Low: res += "Low"; break;
                case FlowPriority.Critical: res += "Critical"; break;

                default:
                    return null;
            }

            return res;
        })();

        public long InQuota => RuleInfo.InQuota;
        public long OutQuota => RuleInfo.OutQuota;
        /// <summary>
        /// Uses the same null / "Inactive" / "Active" scheme as the limit icon states, based on the
        /// quota rule flags.
        /// </summary>
        public string InQuotaIconState
        {
            get
            {
                if (!RuleInfo.HasInQuotaRule)
                    return null;
                if (!RuleInfo.HasActiveInQuotaRule)
                    return "Inactive";

                return "Active";
            }
        }
        public string OutQuotaIconState
        {
            get
            {
                if (!RuleInfo.HasOutQuotaRule)
                    return null;
                if (!RuleInfo.HasActiveOutQuotaRule)
                    return "Inactive";
                return "Active";
            }
        }

        public bool IsInLimitEnabled
        {
            get => RuleInfo.IsInLimitEnabled;
            // The assigned value is ignored and the limit is toggled. Writing true while the limit
            // is already enabled therefore disables it.
            set
            {
                Node.Node.ToggleLimit(RuleDir.In);
            }
        }
        public bool IsOutLimitEnabled
        {
            get => RuleInfo.IsOutLimitEnabled;
            set
            {
                Node.Node.ToggleLimit(RuleDir.Out);
            }
        }

        /// <summary>
        /// A direction whose action is not simple always gets the Complex icon; otherwise the
        /// action is mapped by `GetFwIconType`.
        /// </summary>
        public FwIconType FwIconIn => RuleInfo.IsInFwaSimple ? GetFwIconType(RuleInfo.InFwa) : FwIconType.Complex;
        public FwIconType FwIconOut => RuleInfo.IsOutFwaSimple ? GetFwIconType(RuleInfo.OutFwa) : FwIconType.Complex;

        /// <summary>
        /// Deny and Block share the Deny icon, and any action not listed maps to None.
        /// </summary>
        public FwIconType GetFwIconType(FwAction fwa)
        {
            switch (fwa)
            {
                case FwAction.Allow: return FwIconType.Allow;
                case FwAction.Ask: return FwIconType.Ask;
                case FwAction.Deny: return FwIconType.Deny;
                case FwAction.Block: return FwIconType.Deny;
            }
            return FwIconType.None;
        }
    }

    /// <summary>
    /// Passed to `CompareTo` overrides; `CompareType` selects the sort key, for example Name.
    /// </summary>
    public class NLNodeCompareContext
    {
        public NLNodeCompareType CompareType;
        public AppNameType AppNameType;
    }
}
