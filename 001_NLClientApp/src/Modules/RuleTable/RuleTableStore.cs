using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.RuleTable
{
    /// <summary>
    /// Rows of firewall rules (the Blocker's weight groups derive from it): each row shows one
    /// filter's in and out rule side by side. Between BeginBatchAdd and EndBatchAdd new rows are
    /// kept aside and go into Rows together.
    /// </summary>
    public class RuleTableStore : ViewModel
    {
        List<RuleTableRow> _batch;

        public ObservableCollection<RuleTableRow> Rows { get; } = new ObservableCollection<RuleTableRow>();

        /// <summary>
        /// A new empty row for the filter; its cells add firewall rules.
        /// </summary>
        public RuleTableRow AddEmptyRow(FilterVM filter)
        {
            var row = new RuleTableRow(typeof(FwRuleVM), filter, false);
            AddRow(row);
            return row;
        }

        /// <summary>
        /// An in or out rule goes into the free cell of a row of the same filter and rule type
        /// when there is one; otherwise, and for a both-direction rule, it gets a new row.
        /// </summary>
        public void AddRule(RuleVM rule)
        {
            if (rule.Dir != RuleDir.Both)
            {
                foreach (var row in AllRows())
                {
                    if (!row.IsSingleCell && row.Node == rule.Filter && row.RuleType == rule.GetType() && row.SetRule(rule, false))
                        return;
                }
            }
            AddRow(new RuleTableRow(rule));
        }

        /// <summary>
        /// Clears the cell holding the rule (matched by rule id, as a replaced rule comes as another
        /// object). The row goes too when it is left empty, unless persistRow is set or the row is
        /// persistent. Returns whether the rule was found.
        /// </summary>
        public bool RemoveRule(RuleVM rule, bool persistRow)
        {
            foreach (var row in AllRows())
            {
                var cell = Holds(row.Cell1, rule) ? row.Cell1 : Holds(row.Cell2, rule) ? row.Cell2 : null;
                if (cell == null)
                    continue;

                cell.Rule = null;
                if (!persistRow && !row.IsPersistent && row.Cell1.Rule == null && row.Cell2.Rule == null)
                    RemoveRow(row);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the rows of a filter that is gone.
        /// </summary>
        public void RemoveFilter(FilterVM flt)
        {
            foreach (var row in AllRows().Where(x => x.Node == flt).ToList())
                RemoveRow(row);
        }

        public void BeginBatchAdd()
        {
            if (_batch == null)
                _batch = new List<RuleTableRow>();
        }

        public void EndBatchAdd()
        {
            var batch = _batch;
            _batch = null;
            if (batch == null)
                return;

            foreach (var row in batch)
                Rows.Add(row);
        }

        IEnumerable<RuleTableRow> AllRows()
        {
            return _batch == null ? Rows : Rows.Concat(_batch);
        }

        void AddRow(RuleTableRow row)
        {
            if (_batch != null)
                _batch.Add(row);
            else
                Rows.Add(row);
        }

        void RemoveRow(RuleTableRow row)
        {
            if (!Rows.Remove(row))
                _batch?.Remove(row);
        }

        static bool Holds(RuleTableCell cell, RuleVM rule)
        {
            return cell.Rule != null && cell.Rule.Model.Id == rule.Model.Id;
        }
    }
}
