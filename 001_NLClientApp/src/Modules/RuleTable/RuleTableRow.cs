using System;
using System.Linq;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.RuleTable
{
    /// <summary>
    /// One row of a rule table: the rules of one rule type for one node, an in rule in Cell1 and
    /// an out rule in Cell2. A single-cell row holds one rule of either direction in Cell1 (its
    /// Cell2 stays empty); both-direction rules get such rows.
    /// </summary>
    public class RuleTableRow : ViewModel
    {
        INodeWithFilter _node;
        int _targetWeight;

        /// <summary>
        /// A row for the rule, on the rule's filter; a both-direction rule makes a single-cell row.
        /// </summary>
        public RuleTableRow(RuleVM rule)
            : this(rule.GetType(), rule.Filter, rule.Dir == RuleDir.Both)
        {
            SetRule(rule, true);
        }

        /// <summary>
        /// An empty row on the node; ruleType is the rule view model type (FwRuleVM, LimitRuleVM...)
        /// that its cells add.
        /// </summary>
        public RuleTableRow(Type ruleType, INodeWithFilter node, bool isSingleCell)
        {
            RuleType = ruleType;
            _node = node;
            IsSingleCell = isSingleCell;
            Cell1 = new RuleTableCell(this, isSingleCell ? RuleDir.Both : RuleDir.In);
            Cell2 = new RuleTableCell(this, RuleDir.Out);
        }

        public Type RuleType { get; }

        public INodeWithFilter Node
        {
            get => _node;
            protected set => SetProperty(ref _node, value);
        }

        public bool IsSingleCell { get; }

        public RuleTableCell Cell1 { get; }

        public RuleTableCell Cell2 { get; }

        /// <summary>
        /// The weight a rule added from this row gets (the weight of the group the row is in).
        /// </summary>
        public int TargetWeight
        {
            get => _targetWeight;
            set => SetProperty(ref _targetWeight, value);
        }

        /// <summary>
        /// False when edits in this row must not go to the service at once (a table of cloned
        /// rules, saved later as a whole); the inline editor is opened with it as saveOnClose.
        /// </summary>
        public bool SaveRule { get; set; } = true;

        /// <summary>
        /// A persistent row stays in its table when its last rule is removed.
        /// </summary>
        public bool IsPersistent { get; set; }

        /// <summary>
        /// Puts the rule into the cell of its direction (Cell1 in a single-cell row). An occupied
        /// cell keeps its rule unless replace is set, and a two-cell row takes no both-direction
        /// rule. Returns whether the rule went in.
        /// </summary>
        public bool SetRule(RuleVM rule, bool replace)
        {
            RuleTableCell cell;
            if (IsSingleCell || rule.Dir == RuleDir.In)
                cell = Cell1;
            else if (rule.Dir == RuleDir.Out)
                cell = Cell2;
            else
                return false;

            if (cell.Rule != null && !replace)
                return false;

            cell.Rule = rule;
            return true;
        }

        /// <summary>
        /// A row made for a filter that was not stored yet takes the stored filter when the service
        /// adds it: the same type, name and functions (an app filter from the Add button). Returns
        /// whether the row took it.
        /// </summary>
        public bool UpdateFilter(FilterVM flt)
        {
            if (flt == null || !(Node is FilterVM old) || old == flt || old.Model.InternalId != 0)
                return false;

            var fOld = old.Model.Functions;
            var fNew = flt.Model.Functions;
            if (old.Model.Type != flt.Model.Type || old.Name != flt.Name || fOld.Count != fNew.Count)
                return false;
            if (fOld.OfType<FFAppIdEqual>().Any(x => !fNew.OfType<FFAppIdEqual>().Any(y => y.Values.SequenceEqual(x.Values))))
                return false;

            Node = flt;
            return true;
        }

        /// <summary>
        /// Shows the cells' rules again, after their values changed in place.
        /// </summary>
        public void Refresh()
        {
            Cell1.OnPropertyChanged(nameof(RuleTableCell.Rule));
            Cell2.OnPropertyChanged(nameof(RuleTableCell.Rule));
        }
    }
}
