/*
 * View model behind the inline rule editor. It is bound either to an existing filter or to a node
 * that may not have a filter yet. It keeps the list of InlineRuleVM wrappers being edited, and
 * each wrapper saves itself through this editor. Each save or delete stores its event args in
 * Result, overwriting the last one. The popup reads Result when it closes. OnClosed releases the
 * rules, node and filter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineRuleEditorVM : ViewModel
    {
        List<ByteUnits> _units;
        /// <summary>
        /// Lazily built once and then cached, so bindings always receive the same list instance.
        /// </summary>
        public List<ByteUnits> Units => _units ?? (_units = Enum.GetValues(typeof(ByteUnits)).Cast<ByteUnits>().ToList());

        List<FwAction> _fwActions;
        /// <summary>
        /// FwAction.None is left out, so the user can only pick a real action.
        /// </summary>
        public List<FwAction> FwActions => _fwActions ?? (_fwActions = Enum.GetValues(typeof(FwAction)).Cast<FwAction>().Where(x => x != FwAction.None).ToList());

        public ObservableCollection<InlineRuleVM> Rules { get; } = new ObservableCollection<InlineRuleVM>();
        public InlineRuleEditorEventArgs Result { get; protected set; }
        public QuotaRuleVM ParentQuota { get; protected set; }

        public FilterVM Filter { get; internal set; }
        public INodeWithFilter Node { get; protected set; }
        public int TargetWeight { get; set; }
        public bool SaveOnClose { get; internal set; }

        /// <summary>
        /// Invoked by InlineRuleVM when its enabled state is toggled, so toggling closes the
        /// editor.
        /// </summary>
        public Action CloseAction;

        /// <summary>
        /// Exactly one of Filter and Node is set, depending on which constructor ran; the other
        /// stays null until SaveRule resolves a filter.
        /// </summary>
        public InlineRuleEditorVM(FilterVM filter, QuotaRuleVM parentQuota = null)
        {
            Filter = filter ?? throw new ArgumentNullException();
            ParentQuota = parentQuota;
        }

        public InlineRuleEditorVM(INodeWithFilter node, QuotaRuleVM parentQuota = null)
        {
            Node = node ?? throw new ArgumentNullException();
            ParentQuota = parentQuota;
        }

        public InlineRuleVM CreateRule(RuleVM rule, bool existing)
        {
            // Maps each rule view model type to its inline wrapper; any other rule type throws
            // ArgumentException.
            switch (rule)
            {
                case LimitRuleVM r:
                    return new InlineLimitRuleVM(this, r, existing);
                case FwRuleVM r:
                    return new InlineFwRuleVM(this, r, existing);
                case QuotaRuleVM r:
                    return new InlineQuotaRuleVM(this, r, existing);
                case PriorityRuleVM r:
                    return new InlinePriRuleVM(this, r, existing);
                case IgnoreRuleVM r:
                    return new InlineIgnoreRuleVM(this, r, existing);
                default:
                    throw new ArgumentException("Unsupported rule type");
            }
        }

        internal void OnRuleChange(InlineRuleEditorEventArgs args)
        {
            // Only the latest change is kept, so after an add followed by a delete, Result holds
            // just the delete.
            Result = args;
        }

        public InlineRuleVM AddRule(RuleVM rule, bool existing = true)
        {
            var ruleVm = CreateRule(rule, existing);
            Rules.Add(ruleVm);
            return ruleVm;
        }

        public void AddLimitRule(RuleDir dir, uint limit = 1024 * 50)
        {
            // New rules are built with the editor's Filter, which is null when the editor was
            // created from a node; SaveRule then picks a filter.
            AddRule(new LimitRuleVM(new LimitRule(dir, limit), Filter), false);
        }

        public void AddFwRule(RuleDir dir, FwAction fwa = FwAction.None)
        {
            AddRule(new FwRuleVM(new FwRule(dir, fwa), Filter), false);
        }

        public void AddQuotaRule(RuleDir dir, long quota = 1024L * 1024L)
        {
            AddRule(new QuotaRuleVM(new QuotaRule(dir, quota), Filter), false);
        }

        public void AddPiorityRule(RuleDir dir, FlowPriority pri = FlowPriority.Normal)
        {
            // PriorityRule is built from the priority alone; the direction argument goes unused
            // here.
            AddRule(new PriorityRuleVM(new PriorityRule(pri), Filter), false);
        }

        public void AddIgnoreRule(RuleDir dir)
        {
            AddRule(new IgnoreRuleVM(new IgnoreRule(dir), Filter), false);
        }

        public void AddRule(Type ruleType, RuleDir dir)
        {
            // Chooses a default rule by the row's view model type: a limit of 51200 (1024 × 50), a
            // firewall rule with no action yet, a quota of 1048576 (1024 × 1024), normal priority,
            // or an ignore rule.
            if (ruleType == typeof(LimitRuleVM))
            {
                AddLimitRule(dir, 1024 * 50);
            }
            else if (ruleType == typeof(FwRuleVM))
            {
                AddFwRule(dir, FwAction.None);
            }
            else if (ruleType == typeof(QuotaRuleVM))
            {
                AddQuotaRule(dir, 1024L * 1024L);
            }
            else if (ruleType == typeof(PriorityRuleVM))
            {
                AddPiorityRule(dir, FlowPriority.Normal);
            }
            else if (ruleType == typeof(IgnoreRuleVM))
            {
                AddIgnoreRule(dir);
            }
            else
            {
                throw new Exception("Unknown rule type");
            }
        }

        internal void OnClosed()
        {
            // Each wrapper gets its OnClosed hook before the list is cleared.
            foreach (var r in Rules)
            {
                r.OnClosed();
            }

            Rules.Clear();
            Node = null;
            Filter = null;
        }
    }
}
