/*
 * Presents a bandwidth limit rule to the UI. The base model is cast to LimitRule, and direction
 * and limit size are editable. The limit is exposed zero-padded as the compare key and in bytes
 * per second in the summary. Clone deep-copies the model and keeps the same filter view model.
 */
using System;
using System.Text;
using CoreLib;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    using MarkupExtensions;

    public class LimitRuleVM : RuleVM
    {
        
        public new LimitRule Model
        {
            get
            {
                return (LimitRule)_model;
            }
        }

        public LimitRuleVM(LimitRule model, FilterVM filter = null)
            : base(model, filter)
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
                if(Model.Dir != value)
                {
                    Model.Dir = value;
                    OnPropertyChanged("Dir");
                }
            }
        }
            
        public uint Limit
        {
            get
            {
                return Model.LimitSize;
            }
            // Unlike Dir, this always raises the notice, even when the value is unchanged.
            set
            {                
                Model.LimitSize = value;                
                OnPropertyChanged("Limit");
            }
        }

        public override string ValueCompareKey
        {
            get
            {
                //some padding for string comparison
                return Model.LimitSize.ToString("D10");
            }
        }

        public override string ShortDescription
        {
            get
            {
                var dirStr = RuleDirToString.Convert(Dir);
                return $"Dir-{dirStr}: Limit: {Limit} B/s for {Filter.Name}";

            }
        }

        public override RuleVM Clone()
        {
            return new LimitRuleVM(ObjectCloner.BinaryClone(Model), this.Filter);
        }
    }
}
