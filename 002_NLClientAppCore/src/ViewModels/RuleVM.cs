/*
 * Wraps a service-side Rule in an abstract view model that raises change notifications, and each
 * rule kind extends it in its own subclass. The static Create factory picks the subclass from the
 * rule's runtime type. The constructor caches the created and updated times in local time, the
 * starting time-condition count and the hotkey stored for the rule's Id. Most properties read
 * straight from the wrapped model, and the enabled and weight setters write back to it and also
 * notify any properties derived from them. The TimeConditions collection is built on first read
 * and copies its edits into the model's condition list, then refreshes the cached count and
 * summary text.
 */
using NetLimiter.Service;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using MEX = NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Core.ViewModels
{
    public abstract class RuleVM : ViewModel
    {
        abstract public bool IsDirEditable { get; }
        abstract public string ValueCompareKey { get; }
        abstract public string ShortDescription { get; }

        /// <summary>
        /// Null until TimeConditions is first read, which is when it is built and subscribed.
        /// </summary>
        ObservableCollection<TimeConditionVM> _timeConditions;
        /// <summary>
        /// Cached summary text for ConditionsStr; null means the next read rebuilds it.
        /// </summary>
        string _conditionsStr;


        FilterVM _filter;
        public FilterVM Filter
        {
            get
            {
                return _filter;
            }

            internal set
            {
                SetProperty(ref _filter, value);
            }
        }

        abstract public RuleVM Clone();


        protected Rule _model;
        public Rule Model => _model;

        public Type RuleType => _model.GetType();        
        public string RuleTypeStr => MEX.RuleTypeToString.Convert(_model.GetType());

        public DateTime CreatedLocalTime { get; protected set; }
        public DateTime UpdatedLocalTime { get; protected set; }


        HotKey _associatedHotKey;
        public HotKey AssociatedHotKey
        {
            get
            {
                return _associatedHotKey;
            }

            // Works only on a real change: it notifies the property and the link text derived from
            // it, then stores the value in HotkeySettings under the model's Id. The constructor
            // routes the stored hotkey through here, so a non-null stored hotkey is written back
            // to the same entry.
            set
            {
                if (_associatedHotKey != value)
                {
                    _associatedHotKey = value;
                    OnPropertyChanged(nameof(AssociatedHotKey));
                    OnPropertyChanged(nameof(AssociatedHotKeyLinkButtonText));
                    HotkeySettings.Default.AddRuleHotkey(Model.Id, _associatedHotKey);
                }
            }
        }

        public string AssociatedHotKeyLinkButtonText
        {
            get
            {
                // With no hotkey, a localized prompt for adding one is shown instead of the
                // hotkey's text.
                return _associatedHotKey == null ? MEX.LangExtension.GetString("HKEditorAddHK") : _associatedHotKey.ToString();
            }
        }

        protected RuleVM(Rule model, FilterVM filter)
        {
            _filter = filter;
            // The filter is stored before the null check and may itself be null; EffectiveWeight
            // allows for that.
            _model = model ?? throw new System.ArgumentNullException();
            // Counted from the model, so HasTimeConditions is correct before the TimeConditions
            // collection has ever been built.
            _timeConditionCount = _model.Conditions.OfType<TimeCondition>().Count();
            CreatedLocalTime = model.CreatedTime.ToLocalTime();
            UpdatedLocalTime = model.UpdatedTime.ToLocalTime();

            AssociatedHotKey = HotkeySettings.Default.GetRuleHotKey(_model.Id);
        }


        /// <summary>
        /// Tests the five rule types in order and casts to the first match; any other type throws
        /// ArgumentException. A null model matches none of them, so model.GetType() then throws
        /// NullReferenceException.
        /// </summary>
        public static RuleVM Create(Rule model, FilterVM filter)
        {
            if (model is LimitRule) return new LimitRuleVM(( LimitRule ) model, filter);
            if (model is FwRule) return new FwRuleVM(( FwRule ) model, filter);
            if (model is PriorityRule) return new PriorityRuleVM(( PriorityRule ) model, filter);
            if (model is QuotaRule) return new QuotaRuleVM(( QuotaRule ) model, filter);
            if (model is IgnoreRule) return new IgnoreRuleVM(( IgnoreRule ) model, filter);

            throw new ArgumentException("Rule type not handled: " + model.GetType().ToString());
        }

        virtual public RuleDir Dir
        {
            get
            {
                return _model.Dir;
            }

            // Subclasses whose direction can change must override this; the base setter always
            // throws.
            set
            {
                throw new NotImplementedException("Direction setter not implemented: " + GetType().Name);
            }
        }

        public string DirStr => MEX.RuleDirToString.Convert(_model.Dir);

        public bool IsEnabled
        {
            get
            {
                return _model.IsEnabled;
            }

            set
            {
                if (_model.IsEnabled != value)
                {
                    _model.IsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return _model.IsActive;
            }
        }

        public object Value
        {
            get
            {
                // Pattern-matches on the runtime subclass: most kinds return their typed value, an
                // ignore rule returns formatted text, and any other subclass throws.
                switch (this)
                {
                    case LimitRuleVM x: return x.Limit;
                    case FwRuleVM x: return x.Action;
                    case PriorityRuleVM x: return x.Priority;
                    case QuotaRuleVM x: return x.Quota;
                    case IgnoreRuleVM x: return MEX.RuleValueToString.Convert(x.Model, false);


                    default:
                        throw new Exception("Rule type handler missing: " + GetType().Name);
                }
            }
        }

        public RuleState State => _model.State;

        virtual public string StateStr
        {
            get
            {
                return MEX.RuleStateToString.Convert(_model.State, false);
            }
        }

        public override string ToString()
        {
            return MEX.RuleTypeToString.Convert(RuleType);
        }

        virtual public RuleAdvancedOptions AdvancedOptions => RuleAdvancedOptions.None;
        /// <summary>
        /// True only when a subclass overrides AdvancedOptions to return something other than None.
        /// </summary>
        public bool HasAdvancedOptions => AdvancedOptions != RuleAdvancedOptions.None;


        public object InfoNode => this;

        public bool IsSimple => !HasTimeConditions;

        public int Weight
        {
            get
            {
                return Model.Weight;
            }

            set
            {
                if (Model.Weight != value)
                {
                    Model.Weight = value;
                    OnPropertyChanged(nameof(Weight));
                    // EffectiveWeight depends on Weight, so bindings to it must be refreshed as
                    // well.
                    OnPropertyChanged(nameof(EffectiveWeight));
                }
            }
        }

        public int EffectiveWeight
        {
            get
            {
                // A weight of 0 means the rule takes the filter's effective weight when a filter
                // is set. For example, weight 0 with a filter weight of 5 gives 5, weight 3 gives
                // 3, and weight 0 with no filter gives 0.
                return Model.Weight == 0 && Filter != null ? Filter.Model.EffectiveWeight : Model.Weight;
            }
        }

        public ObservableCollection<TimeConditionVM> TimeConditions
        {
            get
            {
                if(_timeConditions == null)
                {
                    // Each TimeConditionVM wraps the model's own TimeCondition object, so the
                    // handler below can add and remove those same objects.
                    _timeConditions = new ObservableCollection<TimeConditionVM>(_model.Conditions.OfType<TimeCondition>().Select(x => new TimeConditionVM(x)));
                    _timeConditions.CollectionChanged += _timeConditions_CollectionChanged;
                }
                return _timeConditions;
            }
        }

        private void _timeConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items drop their models from the rule's conditions and added items append
            // theirs. A Replace event carries both lists, so it does both.
            if(e.OldItems != null)
            {
                foreach(var item in e.OldItems.Cast<TimeConditionVM>())
                {
                    _model.Conditions.Remove(item.Model);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.Cast<TimeConditionVM>())
                {
                    _model.Conditions.Add(item.Model);
                }
            }
            // Recounts from the model instead of the collection. Setting the summary to null
            // clears the cache, raises its notification and forces a rebuild on the next read.
            TimeConditionCount = _model.Conditions.OfType<TimeCondition>().Count();
            ConditionsStr = null;
        }

        int _timeConditionCount;


        public bool HasTimeConditions => _timeConditionCount > 0;
        public int TimeConditionCount
        {
            get
            {
                return _timeConditionCount;
            }
            protected set
            {
                if (SetProperty(ref _timeConditionCount, value))
                {
                    // Notifies only when the new count is 0 or 1, the values a single add or
                    // remove moves through when HasTimeConditions flips.
                    if(_timeConditionCount == 0 || _timeConditionCount == 1)
                    {
                        OnPropertyChanged(nameof(HasTimeConditions));
                    }
                }
            }
        }

        public string ConditionsStr
        {
            get
            {
                // Builds one line per time condition in the form "Action: Type: ", then day names
                // for weekly conditions, then the time.
                if(_conditionsStr == null)
                {
                    var sb = new StringBuilder();


                    foreach (var item in _model.Conditions.OfType<TimeCondition>())
                    {
                        if (sb.Length > 0)
                            sb.AppendLine();

                        sb.Append(item.Action.ToString()).Append(": ");
                        sb.Append(item.TimeConditionType.ToString()).Append(": ");


                        if (item.TimeConditionType == TimeConditionType.Weekly)
                        {
                            foreach (var day in item.Days)
                                sb.Append(CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[( int ) day % 7]).Append(" ");

                            sb.Append(":");
                        }

                        // A Till condition shows the full local date and time; every other type
                        // shows only the long time of day.
                        if (item.TimeConditionType == TimeConditionType.Till)
                        {
                            sb.Append(item.Time.ToLocalTime().ToString());
                        }
                        else
                        {
                            sb.Append(item.Time.ToLocalTime().ToLongTimeString());
                        }
                    }

                    _conditionsStr = sb.ToString();
                }

                return _conditionsStr;
            }

            // Assigning null clears the cache, and the getter rebuilds the text from the model on
            // the next read.
            protected set
            {
                _conditionsStr = value;
                OnPropertyChanged(nameof(ConditionsStr));
            }
        }

        public bool HasNotes => HasTimeConditions;

        public virtual bool ShowActions => false;
    }
}
