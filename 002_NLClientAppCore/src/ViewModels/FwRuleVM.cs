/*
 * Presents a firewall rule to the UI. The base rule's stored model is cast to FwRule, and
 * direction and action are editable with change notices. The action also serves as the compare key
 * and appears in the one-line summary. Clone deep-copies the model and keeps the same filter view
 * model.
 */
using System;
using System.Text;
using CoreLib;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    using MarkupExtensions;

    public class FwRuleVM : RuleVM
    {
        public new FwRule Model
        {
            get
            {
                return (FwRule)_model;
            }
        }

        public FwRuleVM(FwRule model, FilterVM filter = null)
            :base(model, filter)
        {
        }
        
        public override bool IsDirEditable
        {
            get
            {
                return true;
            }
        }

        public override RuleDir Dir
        {
            get
            {
                return Model.Dir;
            }
            set
            {
                // The notice goes out only when the direction actually changes.
                if(Model.Dir != value)
                {
                    Model.Dir = value;
                    OnPropertyChanged("Dir");
                }
            }
        }

        public FwAction Action
        {
            get
            {
                return Model.Action;
            }
            set
            {
                if(Model.Action != value)
                {
                    Model.Action = value;
                    OnPropertyChanged("Action");
                }
            }
        }

        /// <summary>
        /// Rules are compared by the action's enum name as text.
        /// </summary>
        public override string ValueCompareKey
        {
            get
            {
                return Model.Action.ToString();
            }
        }

        public override string ShortDescription
        {
          get
            {
                var dirStr = RuleDirToString.Convert(Dir);                
                var fwAct  = FwaToString.Convert(this.Model.Action);
                // Reads the filter's Name, so a filter must be attached for the summary.
                return $"Dir-{dirStr}: Blocker: {fwAct}: {Filter.Name}";

            }
        }

        /// <summary>
        /// BinaryClone gives an independent model, but the copy still points to the same FilterVM.
        /// </summary>
        public override RuleVM Clone()
        {
            return new FwRuleVM(ObjectCloner.BinaryClone(Model), this.Filter);
        }
    }
}
