/*
 * Builds the rows of a rule table for one node, grouped by rule kind, from either the node's
 * filter rules or a quota's overflow rule list. RuleSource is the working list: each row
 * collection is built lazily from it and discarded by ResetTable, which also raises change
 * notifications so bound views rebuild. In clone mode the first snapshot is kept in RuleSourceOrig
 * and edits act on copies, so the Get*Rules methods can compare the two lists to find what
 * changed.
 */
using NetLimiter.Lang;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NLClientApp.Modules.RuleTable
{
    public class RuleTableVM : ViewModel
    {
        public QuotaRuleVM ParentQuota { get; protected set; }

        public List<RuleVM> RuleSourceOrig { get; protected set; }
        public List<RuleVM> RuleSource { get; protected set; }

        public INodeWithFilter Node { get; protected set; }
        /// <summary>
        /// Each row list is built on first read and cached until ResetTable clears it; ignore rules
        /// get no empty prototype row, and priority rules use only the both-direction layout.
        /// </summary>
        public IEnumerable<RuleTableRow> LimitRules => _limitRules ?? (_limitRules = InitRules<LimitRuleVM>());
        public IEnumerable<RuleTableRow> FwRules => _fwRules ?? (_fwRules = InitRules<FwRuleVM>());
        public IEnumerable<RuleTableRow> QuotaRules => _quotaRules ?? (_quotaRules = InitRules<QuotaRuleVM>());
        public IEnumerable<RuleTableRow> PriRules => _priRules ?? (_priRules = InitRulesBoth<PriorityRuleVM>());
        public IEnumerable<RuleTableRow> IgnoreRules => _ignoreRules ?? (_ignoreRules = InitRules<IgnoreRuleVM>(false));

        public bool FwRulesSupported => SupportedRuleTypes.Contains(typeof(FwRuleVM));
        public bool LimitRulesSupported => SupportedRuleTypes.Contains(typeof(LimitRuleVM));
        public bool PriRulesSupported => SupportedRuleTypes.Contains(typeof(PriorityRuleVM));
        public bool QuotaRulesSupported => SupportedRuleTypes.Contains(typeof(QuotaRuleVM));
        public bool IgnoreRulesSupported => SupportedRuleTypes.Contains(typeof(IgnoreRuleVM));

        public List<Type> SupportedRuleTypes { get; }
        public bool AuotUpdate { get; }
        public bool CloneRules { get; }


        private List<RuleTableRow> _limitRules = null;
        private List<RuleTableRow> _fwRules = null;
        private List<RuleTableRow> _quotaRules = null;
        private List<RuleTableRow> _priRules = null;
        private List<RuleTableRow> _ignoreRules = null;

        private int _ruleCount;
        public int RuleCount
        {
            get => _ruleCount;
            set { SetProperty(ref _ruleCount, value, nameof(RuleCount)); }
        }

        /// <summary>
        /// Yields the per-kind lists in a fixed order: firewall, limit, priority, quota, ignore.
        /// Reading it builds any list that is not yet cached.
        /// </summary>
        public IEnumerable<RuleTableRow> Rules
        {
            get
            {
                foreach (var fw in FwRules)
                    yield return fw;

                foreach (var limit in LimitRules)
                    yield return limit;

                foreach (var pri in PriRules)
                    yield return pri;

                foreach (var quota in QuotaRules)
                    yield return quota;

                foreach (var ignore in IgnoreRules)
                    yield return ignore;
            }
        }

        /// <summary>
        /// Orders rows for one rule kind: simple incoming rules, then simple outgoing rules paired
        /// into those rows, then an empty prototype row if nothing was found, then simple
        /// both-direction rules, then complex incoming and both-direction rules, then complex
        /// outgoing ones. An unsupported kind yields an empty list.
        /// </summary>
        private List<RuleTableRow> InitRules<T>(bool addPrototype = true) where T : RuleVM
        {
            var rules = new List<RuleTableRow>();
            if (!SupportedRuleTypes.Contains(typeof(T)))
                return rules;

            // add in rules
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.In && x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }
            int index = 0;

            // pair out rules with in rules or add them
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.Out && x.IsSimple))
            {
                // Pairing is by position: with two incoming and three outgoing rules, rows 0 and 1
                // each hold an in/out pair and a third row holds only the last outgoing rule.
                if (index < rules.Count)
                {
                    rules[index].SetRule(rule, true);
                }
                else
                {
                    rules.Add(new RuleTableRow(rule));
                }
                index++;
            }

            // add empty row if necessary
            if (rules.Count == 0 & addPrototype)
                rules.Add(new RuleTableRow(typeof(T), Node, false));

            // add both-direction rules
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.Both && x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }


            // add complex rules and rules with filters
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir != RuleDir.Out && !x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.Out && !x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }

            // SaveRule is the opposite of CloneRules on every row, so in clone mode no row has it
            // set.
            foreach (var rule in rules)
                rule.SaveRule = !CloneRules;

            return rules;
        }

        /// <summary>
        /// Only rules with direction Both get rows here: simple ones, a prototype row flagged true
        /// if none exist, then complex ones. In and Out rules of this kind get no row.
        /// </summary>
        private List<RuleTableRow> InitRulesBoth<T>() where T : RuleVM
        {
            var rules = new List<RuleTableRow>();
            if (!SupportedRuleTypes.Contains(typeof(T)))
                return rules;

            // add both rules
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.Both && x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }
            if (rules.Count == 0)
                rules.Add(new RuleTableRow(typeof(T), Node, true));

            // add complex rules and rules with filters
            foreach (var rule in RuleSource.OfType<T>().Where(x => x.Dir == RuleDir.Both && !x.IsSimple))
            {
                rules.Add(new RuleTableRow(rule));
            }

            foreach (var rule in rules)
                rule.SaveRule = !CloneRules;

            return rules;
        }

        public List<ByteUnits> _byteUnitsList = Enum.GetValues(typeof(ByteUnits)).Cast<ByteUnits>().ToList();

        /// <summary>
        /// Node is required. The weak RuleUpdated handler is added only when autoUpdate is set and
        /// cloneRules is not, so outside rule changes never rebuild a cloning table.
        /// SupportedRuleTypes defaults to all five kinds and must be set before InitRuleList,
        /// because SelectRules filters by it.
        /// </summary>
        public RuleTableVM(INodeWithFilter node, bool autoUpdate = false, bool cloneRules = false, List<Type> supportedRuleTypes = null, QuotaRuleVM parentQuota = null)
        {
            AuotUpdate = autoUpdate;
            CloneRules = cloneRules;
            ParentQuota = parentQuota;
            Node = node ?? throw new ArgumentNullException();
            if (autoUpdate && !cloneRules)
                WeakEventManager<MainVM, RuleArgs>.AddHandler(MainVM.Current, "RuleUpdated", OnRuleEvent);

            System.ComponentModel.PropertyChangedEventManager.AddHandler(MainVM.Current, OnSelectedNodeChanged, "SelectedNode");

            SupportedRuleTypes = supportedRuleTypes ?? new List<Type>()
            {
                typeof(FwRuleVM),
                typeof(LimitRuleVM),
                typeof(PriorityRuleVM),
                typeof(QuotaRuleVM),
                typeof(IgnoreRuleVM)
            };

            InitRuleList();
        }

        /// <summary>
        /// Rebuilds the table when either the old or the new version of the changed rule belongs to
        /// one of the node's filters.
        /// </summary>
        private void OnRuleEvent(object sender, RuleArgs e)
        {
            if ((e.RuleOld != null && Node.HasFilter(e.RuleOld.Filter)) || (e.RuleNew != null && Node.HasFilter(e.RuleNew.Filter)))
            {
                ResetTable();
                return;
            }
        }

        /// <summary>
        /// Appends an added rule only if no rule with its Id is present and removes a deleted one
        /// by Id, then rebuilds. Outside clone mode ResetTable re-reads the rules, so these list
        /// edits only persist in clone mode.
        /// </summary>
        internal void OnRuleChange(InlineRuleEditor.InlineRuleEditorEventArgs e)
        {
            if (RuleSource != null)
            {
                if (e.AddedRule != null && !RuleSource.Any(x => x.Model.Id == e.AddedRule.Rule.Model.Id))
                {
                    RuleSource.Add(e.AddedRule.Rule);
                }

                if (e.DeletedRule != null)
                {
                    RuleSource.RemoveAll(x => x.Model.Id == e.DeletedRule.Rule.Model.Id);
                }
            }
            ResetTable();
        }

        /// <summary>
        /// RuleSource is refreshed first, so the cached lists dropped below rebuild from current
        /// data when the notified properties are read again.
        /// </summary>
        public void ResetTable()
        {
            InitRuleList();

            _fwRules = null;
            _limitRules = null;
            _priRules = null;
            _quotaRules = null;
            _ignoreRules = null;

            OnPropertyChanged(nameof(FwRules));
            OnPropertyChanged(nameof(LimitRules));
            OnPropertyChanged(nameof(PriRules));
            OnPropertyChanged(nameof(QuotaRules));
            OnPropertyChanged(nameof(IgnoreRules));
            OnPropertyChanged(nameof(Rules));
        }

        /// <summary>
        /// In clone mode the snapshot and its copies are made only on the first call, so later
        /// resets keep pending edits; otherwise the rules are re-read on each call.
        /// </summary>
        private void InitRuleList()
        {
            // copy rules in rulesource for autoupdate
            if (CloneRules)
            {
                if (RuleSourceOrig == null)
                {
                    RuleSourceOrig = SelectRules();
                    RuleSource = RuleSourceOrig.Select(x => x.Clone()).ToList();
                }
            }
            else
            {
                RuleSource = SelectRules();
            }

            RuleCount = RuleSource.Count;
        }



        /// <summary>
        /// For a quota table, each id in OnOverflowRules is looked up among the client's rules in
        /// id order, and ids that match nothing are dropped; otherwise the rules of every node
        /// filter are gathered. Both paths keep only supported rule types.
        /// </summary>
        private List<RuleVM> SelectRules()
        {
            if (ParentQuota != null)
            {
                var cln = ParentQuota?.Filter?.Client ?? Node.Client;
                return ParentQuota.Model.OnOverflowRules.Select(id => cln.Rules.FirstOrDefault(rule => rule.Model.Id == id)).Where(x => x != null).Where(x => SupportedRuleTypes.Contains(x.GetType())).ToList();
            }
            else
            {
                return Node.NodeFilters.SelectMany(x => x.Rules).Where(x => SupportedRuleTypes.Contains(x.GetType())).ToList();
            }

        }

        public void Refresh()
        {
            foreach (var row in Rules)
                row.Refresh();

        }


        private void OnSelectedNodeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// An InternalId of 0 marks a rule not yet stored, matching the add branch of
        /// RuleEditorHelper.SaveRule.
        /// </summary>
        public List<RuleVM> GetAddedRules()
        {
            if (RuleSource != null)
                return RuleSource.Where(x => x.Model.InternalId == 0).ToList();

            else
                return new List<RuleVM>();
        }

        /// <summary>
        /// A stored rule counts as updated when no original has its Id or its model is not a clone
        /// of the original's. With no snapshot, as outside clone mode, every stored rule is
        /// returned.
        /// </summary>
        public List<RuleVM> GetUpdatedRules()
        {
            var updated = new List<RuleVM>();
            if (RuleSource == null)
                return updated;

            foreach (var rule in RuleSource.Where(x => x.Model.InternalId != 0))
            {
                var origRule = RuleSourceOrig?.FirstOrDefault(x => x.Model.Id == rule.Model.Id);
                if (!origRule?.Model.IsCloneOf(rule.Model) ?? true)
                    updated.Add(rule);
            }

            return updated;
        }

        /// <summary>
        /// Returns stored originals whose Id no longer appears in the working list; this list is
        /// always empty unless a clone snapshot exists.
        /// </summary>
        public List<RuleVM> GetDeletedRules()
        {
            var deleted = new List<RuleVM>();
            if (RuleSource == null || RuleSourceOrig == null)
                return deleted;

            foreach (var origRule in RuleSourceOrig.Where(x => x.Model.InternalId != 0))
            {
                var rule = RuleSource?.FirstOrDefault(x => x.Model.Id == origRule.Model.Id);
                if (rule == null)
                    deleted.Add(origRule);
            }

            return deleted;
        }
    }
}
