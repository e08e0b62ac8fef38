/*
 * Wraps a service Filter model as a bindable view model and keeps its name, type, base-filter
 * links, functions and attached rules in step with that model. Create picks the subclass that fits
 * the model and then calls Init. Init turns the model's base-filter ids into view models from
 * Client.Filters and subscribes to later edits. Edits to BaseFilters and Functions are copied back
 * into the model's own lists, so those lists keep matching what is shown. OnModelUpdated swaps in
 * a fresh model, raises notices for what differs and rebuilds both collections. Rules are not read
 * from the model; callers feed them through the OnRule methods.
 */
using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    using System.Collections.Specialized;
    using MarkupExtensions;
    using SCollections = System.Collections.ObjectModel;
        
    public class FilterVM : ViewModel, INotifyPropertyChanged, INodeWithFilter
    {
        NLClientVM _client;

        /// <summary>
        /// The client whose Filters list Init searches to resolve base-filter ids; with a null
        /// client the base-filter collection stays empty.
        /// </summary>
        public NLClientVM Client
        {
            get { return _client; }
            protected set
            {
                _client = value;
            }
        }

        public NetLimiter.Service.Filter Model
        {
            get;
            protected set;
        }

        /// <summary>
        /// Renaming refreshes FullName, but FullName follows Name only while the filter has no base
        /// filters.
        /// </summary>
        public string Name
        {
            get
            {
                return Model.Name;
            }
            set
            {
                if (Model.Name != value)
                {
                    Model.Name = value;
                    InitFullName();
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Read-only here; a new weight reaches bindings only through OnModelUpdated, which raises
        /// the Weight notice when it differs.
        /// </summary>
        public int Weight
        {
            get
            {
                return Model.Weight;
                
            }
        }


        /// <summary>
        /// Null until Init runs; Create always calls Init, so instances built through Create have
        /// it set.
        /// </summary>
        private SCollections.ObservableCollection<FilterVM> _baseFilters = null;

        /// <summary>
        /// Holds rules attached from outside through the OnRule methods; it is not filled from the
        /// model, and a Clone starts with it empty.
        /// </summary>
        private SCollections.ObservableCollection<RuleVM> _rules = new SCollections.ObservableCollection<RuleVM>();

        /// <summary>
        /// Built lazily on the first read of Functions; null means it has not been built yet, or
        /// was dropped by InitFunctions.
        /// </summary>
        private SCollections.ObservableCollection<FilterFunctionVM> _filterFunctions = null;

        private string _fullName;
        public string FullName
        {
            get
            {
                return _fullName;
            }
            protected set
            {
                this.SetProperty(ref _fullName, value);
            }
        }

        private string _baseName;
        public string BaseName
        {
            get
            {
                return _baseName;
            }
            protected set
            {
                this.SetProperty(ref _baseName, value);
            }
        }

        /// <summary>
        /// Kept equal to Rules.Count by OnRuleAdded and OnRuleRemoved; OnRuleUpdated replaces an
        /// item in place, so the count does not change.
        /// </summary>
        private int _ruleCount;
        public int RuleCount
        {
            get
            {
                return _ruleCount;
            }
            set
            {
                this.SetProperty(ref _ruleCount, value);
            }
        }

        /// <summary>
        /// Falls back to FullName when Name is null or empty, so an unnamed filter with base
        /// filters Apps and LAN shows "Apps, LAN".
        /// </summary>
        public string NameOrFullName
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                    return Name;

                return FullName;
            }
        }

        public FilterPerType PerType
        {
            get
            {
                return Model.PerType;
            }
            set
            {
                if (Model.PerType != value)
                {
                    Model.PerType = value;
                    OnPropertyChanged("PerType");
                }
            }
        }

        /// <summary>
        /// Filters that the IsTagFilter extension reports as tag filters get the tag icon; every
        /// other filter gets the generic filter node icon.
        /// </summary>
        public virtual object Icon
        {
            get
            {
                if (this.IsTagFilter())
                    return Icons.TagIcon;

                return Icons.FltNodeIcon;
            }
        }

        /// <summary>
        /// Reads the model directly, so a null Functions list counts as having none.
        /// </summary>
        public bool HasFunctions
        {
            get
            {
                FilterFunCollection functions = Model.Functions;
                if (functions == null)
                    return false;

                return functions.Any();
            }
        }

        public bool HasBaseFilters
        {
            get
            {
                List<string> baseFlts = Model.BaseFilters;
                if (baseFlts == null)
                    return false;
                
                return baseFlts.Any();
            }
        }

        /// <summary>
        /// True only when the model has neither functions nor base-filter ids; a filter whose ids
        /// all failed to resolve still counts as non-empty here.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return !HasFunctions && !HasBaseFilters;
            }
        }

        protected FilterVM(NLClientVM client, Filter model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            this.Client = client;
            this.Model = model;
        }

        /// <summary>
        /// The subtype is chosen by the model's runtime type: StorePackageFilter is tested first,
        /// then SvcPackageFilter, and anything else becomes a plain FilterVM. Init runs here rather
        /// than in the constructor, so the virtual InitFullName executes only after the subclass
        /// constructor has finished.
        /// </summary>
        public static FilterVM Create(NLClientVM client, Filter model)
        {
            FilterVM result = null;

            var spfm = model as StorePackageFilter;
            if (spfm != null)
            {
                result = new StorePackageFilterVM(client, spfm);
            }            
            else
            {
                var sp4fm = model as SvcPackageFilter;
                if (sp4fm != null)
                {
                    result = new SvcPackageFilterVM(client, sp4fm);
                }                
                else
                {
                    result = new FilterVM(client, model);
                }
            }

            result.Init();

            return result;
        }

        public object InfoNode
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Localises Type through a new EnumToLangConverter with "FilterType" as the parameter; a
        /// result that is not a string yields null.
        /// </summary>
        public string TypeStr
        {
            get
            {
                return (new EnumToLangConverter().Convert(Type, typeof(string), "FilterType", null)) as string;
            }
        }
       

        public bool IsCompositeFilter
        {
            get
            {
                return Model.Type == FilterType.Composite;
            }
        }

        /// <summary>
        /// Any non-composite type, zone included, counts as a base filter.
        /// </summary>
        public bool IsBaseFilter
        {
            get
            {
                return Model.Type != FilterType.Composite;
            }
        }

        public bool IsZone
        {
            get
            {
                return Model.Type == FilterType.Zone;
            }
        }

        /// <summary>
        /// Unlike IsEmpty, this checks the resolved base-filter view models, so ids with no match
        /// in Client.Filters do not count; it needs Init to have run.
        /// </summary>
        public bool IsAny
        {
            get
            {
                return !_baseFilters.Any() && !HasFunctions;
            }
        }

        public bool IsPredefined
        {
            get
            {
                return Model.IsPredefined;
            }
        }

        public string PerTypeStr
        {
            get
            {
                return FilterPerTypeToString.Convert(Model.PerType);
            }
        }  

        public bool IsPerType
        {
            get
            {
                return Model.PerType != FilterPerType.None;
            }
        }

        public SCollections.ObservableCollection<FilterVM> BaseFilters
        {
            get
            {
                return _baseFilters;
            }
        }

        public SCollections.ObservableCollection<RuleVM> Rules
        {
            get
            {
                return _rules;
            }
        }

        /// <summary>
        /// The first read builds the collection from the model; later reads return the same
        /// instance until InitFunctions drops it.
        /// </summary>
        public SCollections.ObservableCollection<FilterFunctionVM> Functions
        {
            get
            {
                if(_filterFunctions == null)
                {
                    InitFunctions();
                }

                return _filterFunctions;
            }
        }        

        /// <summary>
        /// A filter acting as a tree node stands for exactly itself; HasFilter and CreateNodeFilter
        /// follow the same rule.
        /// </summary>
        public IEnumerable<FilterVM> NodeFilters
        {
            get
            {
                yield return this;
            }
        }

        /// <summary>
        /// Works as a toggle. With no collection it builds one from Model.Functions and subscribes
        /// to it. With a collection it unsubscribes and drops it, so the next Functions read
        /// rebuilds from the current model. Either way a Functions notice goes out.
        /// </summary>
        private void InitFunctions()
        {
            if (_filterFunctions == null)
            {
                _filterFunctions = new SCollections.ObservableCollection<FilterFunctionVM>(
                    Model
                        .Functions
                        .Select(x =>
                        {
                            return new FilterFunctionVM(this, x);
                        }));

                _filterFunctions.CollectionChanged += _filterFunctions_CollectionChanged;
            }
            else
            {
                _filterFunctions.CollectionChanged -= _filterFunctions_CollectionChanged;
                _filterFunctions = null;
            }

            OnPropertyChanged("Functions");            
        }

        /// <summary>
        /// Called by Create and by OnModelUpdated. The handler comes off the previous collection
        /// first, so later edits to a discarded collection cannot write ids into the current model.
        /// </summary>
        private void Init()
        {
            if(_baseFilters != null)
            {
                _baseFilters.CollectionChanged -= this._baseFilters_CollectionChanged;
            }

            _baseFilters = new SCollections.ObservableCollection<FilterVM>();

            // Ids with no matching filter in Client.Filters are skipped, so the collection can be
            // shorter than Model.BaseFilters. Later insertions, mirrored by index, then line up
            // only when both lists match.
            if (Model.BaseFilters != null && Client != null)
            {                
                foreach (var fltId in Model.BaseFilters)
                {
                    var flt = Client.Filters.FirstOrDefault(x => x.Model.Id == fltId);
                    if (flt != null)
                    {
                        _baseFilters.Add(flt);
                    }
                }
            }

            // Subscribing only after the fill keeps the initial Adds from being copied back into
            // Model.BaseFilters, which already holds those ids and would otherwise get duplicates.
            _baseFilters.CollectionChanged += this._baseFilters_CollectionChanged;
            
            // Must follow the fill, because InitFullName reads names from BaseFilters.
            InitFullName();
            OnPropertyChanged("BaseFilters");
        }

        /// <summary>
        /// Mirrors edits into the model's id list, removing by id and inserting by index. A Move
        /// removes, then reinserts, and a Replace does the same. A Reset carries no OldItems, so the model is left untouched.
        /// </summary>
        private void _baseFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var old in e.OldItems.Cast<FilterVM>())
                    this.Model.BaseFilters.Remove(old.Model.Id);
            }
            if (e.NewItems != null)
            {
                // The first insertion into a filter whose model had no id list creates the list.
                if (this.Model.BaseFilters == null)
                    this.Model.BaseFilters = new List<string>();
                this.Model.BaseFilters.InsertRange(e.NewStartingIndex, e.NewItems.Cast<FilterVM>().Select(x => x.Model.Id));
            }
            InitFullName();
        }
        
        /// <summary>
        /// A null info.Filter leaves everything unchanged. The old model is kept only to compare
        /// Weight, Name and Type, and a notice is raised for each one that differs.
        /// </summary>
        public virtual void OnModelUpdated(FilterUpdateInfo info)
        {
            if (info.Filter == null)
                return;

            var ogModel = this.Model;
            this.Model = info.Filter;

            if (this.Model.Weight != ogModel.Weight)
                OnPropertyChanged("Weight");

            if (this.Model.Name != ogModel.Name)
                OnPropertyChanged("Name");

            if (this.Model.Type != ogModel.Type)
            {
                OnPropertyChanged("Type");
                OnPropertyChanged("IsZone"); //also send zone property notification as wel
            }

            // If functions were already built this drops them for a lazy rebuild; if they were
            // never built it builds them from the new model now.
            InitFunctions();
            // Rebuilds the base filters from the new model's ids and refreshes FullName and
            // BaseName.
            this.Init();            
        }


        /// <summary>
        /// Mirrors edits by position: removals take the same range out of Model.Functions, and
        /// insertions put the new items' models at the same index, so both lists must keep the same
        /// order. A Move removes at the old index and inserts at the new one; a Reset carries
        /// neither list and changes nothing.
        /// </summary>
        private void _filterFunctions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {                
                Model.Functions.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
            }
            if (e.NewItems != null)
            {
                
                Model.Functions.InsertRange(e.NewStartingIndex, e.NewItems.Cast<FilterFunctionVM>().Select(x => x.Model));
            }
        }

        public void OnRuleAdded(RuleVM rule)
        {
            _rules.Add(rule);
            this.RuleCount = _rules.Count;
        }

        public void OnRuleRemoved(RuleVM rule)
        {
            _rules.Remove(rule);
            this.RuleCount = _rules.Count;
        }

        /// <summary>
        /// ruleOld must be in Rules; otherwise IndexOf gives -1 and the indexer throws.
        /// </summary>
        public void OnRuleUpdated(RuleVM ruleNew, RuleVM ruleOld)
        {
            _rules[_rules.IndexOf(ruleOld)] = ruleNew;
        }

        /// <summary>
        /// Reference equality: only this very instance matches, not another view model over an
        /// equal model.
        /// </summary>
        public bool HasFilter(FilterVM flt)
        {
            return this == flt;
        }


        public FilterVM CreateNodeFilter()
        {
            return this;
        }

        /// <summary>
        /// The model is cloned and passed through Create, so the copy gets the same subtype and a
        /// fresh Init that resolves base filters against the same client; its Rules start empty.
        /// </summary>
        public FilterVM Clone()
        {
            return FilterVM.Create(this.Client, this.Model.Clone());
        }

        public override string ToString()
        {
            return this.FullName;
        }

        /// <summary>
        /// The setter also notifies the two derived type flags; IsZone is raised only by
        /// OnModelUpdated.
        /// </summary>
        public FilterType Type
        {
            get
            {
                return Model.Type;
            }
            set
            {
                if (Model.Type != value)
                {
                    Model.Type = value;
                    OnPropertyChanged("Type");
                    OnPropertyChanged("IsCompositeFilter");
                    OnPropertyChanged("IsBaseFilter");
                }
            }
        }

        /// <summary>
        /// With no base filters (no list, or an empty one), the full name is the filter's own name.
        /// Otherwise it is the base filter names joined by ", ", for example "Web, Mail", and Name
        /// is ignored.
        /// </summary>
        protected virtual void InitFullName()
        {
            if(Model.BaseFilters == null || Model.BaseFilters.Count == 0)
            {
                FullName = Model.Name;
                BaseName = "";

                return;
            }

            string basename = "";
            // Iterates the resolved view models, not the ids, so an id with no match in
            // Client.Filters contributes no name; if every id is unmatched, both names become
            // empty strings.
            foreach(var bf in BaseFilters)
            {
                if(basename != "")
                {
                    basename += ", ";
                }

                basename += bf.Model.Name;
            }
            BaseName = basename;
            FullName = basename;
        }
    }
}
