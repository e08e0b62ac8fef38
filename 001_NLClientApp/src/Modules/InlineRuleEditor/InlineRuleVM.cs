/*
 * Wraps one rule view model for the inline editor. It holds the editable weight and error state,
 * and writes the rule back to the service client. SaveRule first resolves or creates a filter and
 * fills in defaults. It then adds or updates the rule only when the editor's SaveOnClose is set,
 * records the change on the editor, links the rule to a parent quota's overflow list, and rewraps
 * the result. Delete removes the rule from the service and from the editor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineRuleVM : ViewModel
    {
        /// <summary>
        /// A fresh GUID per instance, so no two wrappers ever share a group name.
        /// </summary>
        public string GroupName { get; } = Guid.NewGuid().ToString();

        public RuleVM Rule { get; protected set; }
        public InlineRuleEditorVM Editor { get; protected set; }

        public bool IsExisting { get; }

        bool _showWeightOptions;
        public bool ShowWeightOptions
        {
            get { return _showWeightOptions; }
            set { SetProperty(ref _showWeightOptions, value); }
        }

        int _weight;
        public int Weight
        {
            get { return _weight; }
            // Compares with the current value and raises a notification only on a real change.
            set
            {
                if (Weight != value)
                {
                    _weight = value;
                    OnPropertyChanged();
                }
            }
        }

        bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (SetProperty(ref _hasError, value))
                {
                    // Clearing the flag also clears the message. The two setters stop recursing
                    // because SetProperty returns false once a value is unchanged.
                    if (!value)
                        ErrorMessage = null;
                }
            }
        }

        string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (SetProperty(ref _errorMessage, value))
                {
                    // Any non-null message, even an empty one, sets HasError.
                    HasError = (value != null) ? true : false;
                }
            }
        }

        /// <summary>
        /// The values 0 through 100 inclusive.
        /// </summary>
        public IEnumerable<int> Weights => Enumerable.Range(0, 101);
        public string WeightText
        {
            get { return _weight.ToString(); }
            set
            {
                // Empty text means 0. A number is accepted only if it lies between 0 and
                // int.MaxValue - 1, so "-5" is silently ignored. Text that is not a number throws
                // ArgumentException.
                if (string.IsNullOrEmpty(value)) Weight = 0;
                else if (int.TryParse(value, out int res))
                {
                    if (res >= 0 && res < int.MaxValue)
                    {
                        Weight = res;
                    }
                }
                else
                {
                    throw new ArgumentException();
                }

                // Raised even when nothing was accepted, so bound views re-read the kept value.
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get { return Rule.IsEnabled; }
            set
            {
                // Toggling saves at once and then closes the editor, with no separate confirmation
                // step.
                if (value != Rule.IsEnabled)
                {
                    Rule.IsEnabled = value;
                    SaveRule();
                    OnPropertyChanged();
                    Editor.CloseAction?.Invoke();
                }
            }
        }

        public InlineRuleVM(InlineRuleEditorVM editor, RuleVM rule, bool existing)
        {
            Editor = editor ?? throw new ArgumentNullException();
            Rule = rule ?? throw new ArgumentNullException();
            IsExisting = existing;
            _weight = Rule.Weight;
        }

        public void SaveRule()
        {
            try
            {
                // The filter is resolved in order: the editor's filter, the rule's own filter, the
                // node's first filter, and finally a newly created node filter.
                var filter = Editor.Filter ?? Rule.Filter ?? Editor.Node.NodeFilters.FirstOrDefault() ?? Editor.Node.CreateNodeFilter();

                // An InternalId of 0 marks a filter that the client does not know yet. It is added
                // first so the rule has a filter to attach to.
                if (filter.Model.InternalId == 0)
                {
                    var client = filter.Client ?? Editor.Node.Client;
                    filter = FilterVM.Create(client, client.Model.AddFilter(filter.Model));
                }

                var r = Rule.Model;

                // A firewall rule saved without an action defaults to Block.
                if (Rule is FwRuleVM fwr && fwr.Action == FwAction.None)
                {
                    fwr.Action = FwAction.Block;
                }

                // A weight of 0 means no explicit weight was chosen. For example, with
                // EffectiveWeight 10 and TargetWeight 20 the rule gets 20; with EffectiveWeight 20
                // it keeps 0.
                if (Weight == 0 && filter.Model.EffectiveWeight != Editor.TargetWeight)
                {
                    Rule.Weight = Editor.TargetWeight;
                }
                else
                {
                    Rule.Weight = Weight;
                }

                if (Editor.ParentQuota != null)
                {
                    // Under a parent quota, the rule is enabled only while that quota is in
                    // overflow.
                    r.IsEnabled = Editor.ParentQuota.IsOverflow;
                }
                if (Rule.Model.InternalId == 0)
                {
                    // Without SaveOnClose, r stays the unsaved model, and the change is only
                    // recorded on the editor.
                    if (Editor.SaveOnClose)
                    {
                        r = filter.Client.Model.AddRule(filter.Model.Id, Rule.Model);
                    }

                    Editor.OnRuleChange(new InlineRuleEditorEventArgs() { AddedRule = this });
                }
                else
                {
                    if (Editor.SaveOnClose)
                    {
                        r = filter.Client.Model.UpdateRule(Rule.Model).Rule;
                    }

                    Editor.OnRuleChange(new InlineRuleEditorEventArgs() { UpdatedRule = this });
                }

                // The rule ID is added to the quota's overflow list only once, and only for a rule
                // the service has stored. The quota is then sent back so the link persists.
                if (Editor.SaveOnClose && r.InternalId != 0 && Editor.ParentQuota != null && !Editor.ParentQuota.Model.OnOverflowRules.Contains(r.Id))
                {
                    Editor.ParentQuota.Model.OnOverflowRules.Add(r.Id);
                    filter.Client.Model.UpdateRule(Editor.ParentQuota.Model);
                }

                // The wrapper is rebuilt on the returned model and resolved filter, so later saves
                // take the update path.
                Rule = RuleVM.Create(r, filter);
            }
            catch (Exception ex)
            {
                // Any failure is handed to UIHelper.ShowError instead of being rethrown.
                UIHelper.ShowError(null, ex);
            }
        }

        public void Delete()
        {
            if (Rule.Filter == null || Rule.Filter.Client == null) return;

            try
            {
                // The rule is removed from the service only in save mode and only if it was ever
                // stored there.
                if (Editor.SaveOnClose && Rule.Model.InternalId != 0)
                {
                    Rule.Filter.Client.Model.RemoveRule(Rule.Model);
                }

                // If RemoveRule threw, this point is never reached, so the wrapper stays in the
                // list and no deletion is recorded.
                Editor.Rules.Remove(this);
                Editor.OnRuleChange(new InlineRuleEditorEventArgs() { DeletedRule = this });
            }
            catch { }
        }

        /// <summary>
        /// Empty hook; subclasses override it to release their own state when the editor closes.
        /// </summary>
        public virtual void OnClosed()
        {
        }
    }
}
