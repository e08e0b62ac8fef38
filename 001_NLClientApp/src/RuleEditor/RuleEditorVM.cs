/*
 * Backs a dialog that creates or edits one rule for a filter. Each constructor fixes the filter
 * (from the edited rule or a node) or leaves the choice among the client's zone and "any" filters,
 * and then calls Init, which fills the option lists and selects the first candidate rule. Setting
 * SelectedRule picks the display units and, for quota rules, attaches the reset time condition
 * editor. Limit and Quota keep the typed text and write its byte value into the selected rule's
 * model. Save stores a clone of that model through RuleEditorHelper, then links it to a parent
 * quota and applies the rule table's deleted, updated and added overflow rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using CoreLib;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.RuleTable;

namespace NLClientApp.RuleEditor
{
	public class RuleEditorVM : ViewModel
	{

		FilterSelectItem _selectedFilter;
		FilterVM _selectedZone;
		TimeConditionEditorVM _resetTimeCond;
		NLClientApp.Modules.RuleTable.RuleTableVM _ruleTable;
		RuleVM _selectedRule;
		NLClientApp.Modules.RuleEditor.TimeCondTypeVM _selectedResetCondType;
		ByteUnits _byteUnits;
		/// <summary>
		/// _limitStr and _quotaStr cache the text shown for Limit and Quota; null makes the getter
		/// rebuild it from the rule model in the current ByteUnits.
		/// </summary>
		string _limitStr;
		string _quotaStr;

		#region Properties

		public QuotaRuleVM ParentQuota { get; protected set; }
		public RuleVM RuleToEdit { get; protected set; }
		public NLClientVM Client { get; protected set; }
		public ObservableCollection<FilterSelectItem> Filters { get; protected set; }
		public ObservableCollection<FilterVM> Zones { get; protected set; }
		public List<RuleVM> Rules { get; protected set; }
		public bool IsRuleTypeEnabled { get; private set; }

		public FilterSelectItem SelectedFilter
		{
			get { return this._selectedFilter; }
			set
			{
				// IsZoneAllowed depends on the selected filter, so it is re-raised on a real
				// change, and a zone picked earlier is cleared when the new filter does not allow
				// one.
				if (SetProperty(ref _selectedFilter, value))
				{
					OnPropertyChanged(nameof(IsZoneAllowed));
					if (!this.IsZoneAllowed)
						this.SelectedZone = null;

				}
			}
		}

		public FilterVM SelectedZone
		{
			get { return _selectedZone; }
			set { SetProperty(ref _selectedZone, value); }
		}
		public TimeConditionEditorVM ResetConditionEditor
		{
			get { return this._resetTimeCond; }
			set
			{
				SetProperty(ref this._resetTimeCond, value);
			}
		}

		public NLClientApp.Modules.RuleTable.RuleTableVM RuleTable
		{
			get { return _ruleTable; }
			set { SetProperty(ref _ruleTable, value); }
		}

		public RuleVM SelectedRule
		{
			get { return this._selectedRule; }
			set
			{
				// Assigning the same rule again returns early, so units are not recomputed and the
				// collection handler is not attached a second time.
				if (this._selectedRule == value)
					return;


				this._selectedRule = value;

				var defaultUnits = GeneralSettings.Default.ByteUnits;

				if (this._selectedRule is LimitRuleVM limitRule)
				{
					// Units are chosen from the rule's current value; when they differ from the
					// current units, the ByteUnits setter also clears the cached Limit and Quota
					// text.
					this.ByteUnits = ByteValueConverter.GetAutoUnits(limitRule.Limit, defaultUnits);
				}
				else if (this._selectedRule is QuotaRuleVM quotaRule)
				{
					this.ByteUnits = ByteValueConverter.GetAutoUnits(quotaRule.Quota, defaultUnits);
					// Any add or remove in the quota rule's time conditions re-runs
					// InitResetCondition.
					this._selectedRule.TimeConditions.CollectionChanged += TimeConditions_CollectionChanged;
					this.InitResetCondition();
				}

				OnPropertyChanged(nameof(SelectedRule));
			}
		}

		private void TimeConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.InitResetCondition();
		}

		private void InitResetCondition()
		{
			// The reset condition is the first time condition whose Action is Matched; the editor
			// is replaced only when it is not already holding that same object.
			var cond = this.SelectedRule?.TimeConditions.FirstOrDefault(x => x.Action == NetLimiter.Service.RuleConditionAction.Matched);
			if (cond != null)
			{
				if (this.ResetConditionEditor?.Condition != cond)
				{
					this.ResetConditionEditor = new TimeConditionEditorVM(cond);
					this.SelectedResetCondType = this.TimeCondTypes.FirstOrDefault(x => x.TimeConditionType == cond.TimeConditionType);
				}

				return;
			}

			// With no Matched condition, a fresh condition is marked Matched and the leading
			// null-type entry is selected. That entry keeps the condition out of the rule until
			// another type is picked.
			this.ResetConditionEditor = new TimeConditionEditorVM(null);
			this.ResetConditionEditor.Condition.Action = RuleConditionAction.Matched;
			this.SelectedResetCondType = this.TimeCondTypes.First();
		}

		public List<NLClientApp.Modules.RuleEditor.TimeCondTypeVM> TimeCondTypes { get; private set; }

		public bool ShowResetEditor
		{
			get
			{
				// The editor is shown for every entry except the leading one, whose
				// TimeConditionType is null.
				return SelectedResetCondType?.TimeConditionType != null;
			}
		}

		public NLClientApp.Modules.RuleEditor.TimeCondTypeVM SelectedResetCondType
		{
			get
			{
				return this._selectedResetCondType;
			}
			set
			{
				if (!SetProperty(ref _selectedResetCondType, value))
					return;

				// Adding the condition fires CollectionChanged, but InitResetCondition then finds
				// the editor already holds it and leaves it. Choosing the null entry removes every
				// Matched condition; the list copy lets the loop change the collection.
				if (value.TimeConditionType != null)
				{
					ResetConditionEditor.TimeConditionType = value.TimeConditionType.Value;
					if (!SelectedRule.TimeConditions.Contains(ResetConditionEditor.Condition))
						SelectedRule.TimeConditions.Add(ResetConditionEditor.Condition);
				}
				else
				{
					foreach (var x in SelectedRule.TimeConditions.Where(x => x.Action == RuleConditionAction.Matched).ToList())
					{
						SelectedRule.TimeConditions.Remove(x);
					}
				}

				OnPropertyChanged(nameof(ShowResetEditor));
			}
		}

		public INodeWithFilter Node { get; protected set; }
		public bool IsEditMode
		{
			get
			{
				return this.RuleToEdit != null;
			}
		}
		public bool IsAddNewMode
		{
			get
			{
				return !IsEditMode;
			}
		}
		public bool HasNode
		{
			get
			{
				return Node != null;
			}
		}
		public List<FwAction> FwActions { get; protected set; }
		/// <summary>
		/// Enumerable.Range(0, 101) yields the 101 values 0 through 100.
		/// </summary>
		public IEnumerable<int> Weights { get { return Enumerable.Range(0, 101); } }
		public int Weight
		{
			get
			{
				return this.SelectedRule.Weight;
			}
			set
			{
				if (value < 0 || value >= int.MaxValue)
					throw new ArgumentException("Out of range", "weight");

				this.SelectedRule.Weight = value;
			}
		}
		public List<RuleDir> Directions { get; protected set; }

		public Dictionary<FlowPriority, string> Priorities { get; protected set; }
		public bool IsSchedulerSupported { get; set; }

		public ByteUnits ByteUnits
		{
			get { return _byteUnits; }
			set
			{
				// Clearing both cached strings makes their getters convert the stored byte values
				// again in the new units.
				if (SetProperty(ref _byteUnits, value))
				{
					this.Limit = null;
					this.Quota = null;
				}
			}
		}

		public IEnumerable<ByteUnits> ByteUnitsList { get; } = Enum.GetValues(typeof(ByteUnits)).Cast<ByteUnits>().ToList();

		public bool IsZoneAllowed
		{
			get
			{
				// Zones are offered only while adding a rule with a filter selected. The item's
				// Filter must then be null or of type Application.
				if (IsEditMode || _selectedFilter == null)
					return false;

				if (_selectedFilter.Filter != null)
				{
					if (_selectedFilter.Filter.Type != FilterType.Application)
						return false;
				}

				return true;
			}
		}

		public bool IsNewFilter { get; protected set; }

		#region RuleSpecific

		//limit rule

		public LimitRuleVM LimitRule
		{
			get
			{
				// A direct cast: reading this throws InvalidCastException while the selected rule
				// is another type.
				return (LimitRuleVM)this._selectedRule;
			}
		}

		public QuotaRuleVM QuotaRule
		{
			get
			{
				return (QuotaRuleVM)this._selectedRule;
			}
		}

		public string Limit
		{
			get
			{
				if (this._limitStr == null)
				{
					// The byte value is shown in the current units, rounded to four decimals; for
					// example, Math.Round(1.23456, 4) gives 1.2346.
					_limitStr = Math.Round(ByteValueConverter.Convert(this.LimitRule.Limit, this._byteUnits), 4).ToString();
				}

				return this._limitStr;
			}
			set
			{
				if (_limitStr != value)
				{
					_limitStr = value;
					if (_limitStr != null)
					{
						// The text is converted to bytes in the current units. Results at or below
						// zero, or above uint.MaxValue, throw after _limitStr already holds the
						// text. The cast drops any fraction, so 1023.9 stores 1023.
						double valBytes = ByteValueConverter.Convert(value, this._byteUnits);

						if (valBytes <= 0)
							throw new Exception("The limit must be positive number.");
						if (valBytes > uint.MaxValue)
							throw new Exception("The limit is too large.");

						this.LimitRule.Limit = (uint)valBytes;
					}
					OnPropertyChanged(nameof(Limit));
				}
			}
		}

		//quota rule
		public string Quota
		{
			get
			{
				if (this._quotaStr == null)
				{
					_quotaStr = Math.Round(ByteValueConverter.Convert(this.QuotaRule.Quota, this._byteUnits), 4).ToString();
				}

				return this._quotaStr;
			}
			set
			{
				if (_quotaStr != value)
				{
					_quotaStr = value;
					if (_quotaStr != null)
					{
						// Same steps as Limit, with long.MaxValue as the upper bound and a long
						// cast that drops the fraction.
						double valBytes = ByteValueConverter.Convert(value, this._byteUnits);

						if (valBytes <= 0)
							throw new Exception("Quota can't be negative number.");
						if (valBytes > long.MaxValue)
							throw new Exception("Quota too big.");

						this.QuotaRule.Quota = (long)valBytes;
					}
					OnPropertyChanged(nameof(Quota));
				}
			}
		}

		//priority rule
		public KeyValuePair<FlowPriority, string> Priority
		{
			get
			{
				var rule = (PriorityRuleVM)this._selectedRule;
				// Priorities holds every FlowPriority except Disabled, so a rule set to Disabled
				// yields the default pair.
				return this.Priorities.FirstOrDefault(x => x.Key == rule.Priority);
			}
			set
			{
				((PriorityRuleVM)this._selectedRule).Priority = value.Key;
			}
		}
		#endregion

		#endregion

		#region Constructor


		public RuleEditorVM(NLClientVM client)
		{
			Init(client);
		}

		public RuleEditorVM(RuleVM ruleToEdit)
		{
			// Editing requires a rule whose filter has a client; that filter becomes the only
			// preset choice.
			this.RuleToEdit = ruleToEdit ?? throw new ArgumentNullException(nameof(ruleToEdit));
			if (ruleToEdit.Filter == null)
				throw new ArgumentNullException($"{nameof(ruleToEdit)}.{nameof(ruleToEdit.Filter)}");
			else if (ruleToEdit.Filter.Client == null)
				throw new ArgumentNullException($"{nameof(ruleToEdit)}.{nameof(ruleToEdit.Filter)}.Service");

			SetFixedFilter(ruleToEdit.Filter);

			this.Rules = new List<RuleVM>();
			// The editor's only candidate wraps the clone from Model.Clone(), so edits go to that
			// copy and not to ruleToEdit's model.
			this.Rules.Add(RuleVM.Create(ruleToEdit.Model.Clone(), ruleToEdit.Filter));

			Init(ruleToEdit.Filter.Client);
		}

		public RuleEditorVM(INodeWithFilter node = null, RuleVM ruleToCreate = null)
		{
			// Without a node, the active client of MainVM.Current is used.
			NLClientVM client = node?.Client ?? MainVM.Current.ActiveClient;
			if (client == null)
				throw new ArgumentNullException(nameof(client));

			this.Node = node;
			if (node != null)
			{

				// The node's first filter is reused. When it has none, a new one is created and
				// IsNewFilter is set.
				var flt = node.NodeFilters.FirstOrDefault();
				if (flt == null)
				{
					flt = node.CreateNodeFilter();
					IsNewFilter = true;
				}

				SetFixedFilter(flt);


			}

			Init(client, ruleToCreate);
		}

		private void SetFixedFilter(FilterVM flt)
		{
			if (flt == null)
				return;

			var fsItem = new FilterSelectItem(flt);
			this.Add(fsItem);
			this.SelectedFilter = fsItem;
		}

		public FilterSelectItem Add(FilterSelectItem item)
		{
			if (item == null)
				return null;

			if (this.Filters == null)
				this.Filters = new ObservableCollection<FilterSelectItem>();

			// An item counts as a duplicate on equal AppId or equal filter model Id; the existing
			// match is returned and nothing is added.
			var res = this.Filters.FirstOrDefault(x =>
			{
				if (item.AppId != null && item.AppId.Equals(x.AppId))
					return true;

				if (item.Filter != null && x.Filter?.Model.Id == item.Filter.Model.Id)
					return true;

				return false;
			});

			if (res != null)
				return res;


			this.Filters.Add(item);
			return item;
		}


		private void Init(NLClientVM client, RuleVM ruleToCreate = null)
		{
			this.Client = client ?? throw new ArgumentNullException("client");
			this.IsSchedulerSupported = client.License.Model.SupporetedFeatures.IsSupported(ProductFeatures.Scheduler);

			// Filters set by SetFixedFilter stay the only choices; otherwise the client's zone and
			// "any" filters are listed.
			if (this.Filters == null)
				this.InitFilters();

			this.Zones = new ObservableCollection<FilterVM>(client.Filters.Where(x => x.Model.Type == FilterType.Zone));

			this.InitTimeCondTypes();

			// Rules is preset only by the edit constructor. Otherwise a passed rule is the sole
			// candidate, or one default of each type is offered: a 5 * 1024 = 5120 limit in, a
			// 1024 * 1024 = 1048576 quota out. Firewall and quota defaults appear only when the
			// license supports those features.
			if (this.Rules == null)
			{
				this.Rules = new List<RuleVM>();
				if (ruleToCreate != null)
				{
					this.Rules.Add(ruleToCreate);
				}
				else
				{
					this.Rules.Add(new LimitRuleVM(new LimitRule(RuleDir.In, 5 * 1024)));
					this.Rules.Add(new PriorityRuleVM(new PriorityRule(FlowPriority.Normal)));
					if (this.Client.License.Model.SupporetedFeatures.IsSupported(ProductFeatures.Firewall))
						this.Rules.Add(new FwRuleVM(new FwRule(RuleDir.In, FwAction.Allow)));

					if (this.Client.License.Model.SupporetedFeatures.IsSupported(ProductFeatures.Quotas))
						this.Rules.Add(new QuotaRuleVM(new QuotaRule(RuleDir.Out, 1024 * 1024)));

					this.Rules.Add(new IgnoreRuleVM(new IgnoreRule(RuleDir.Out)));
				}
			}

			if (this.Rules.OfType<PriorityRuleVM>().FirstOrDefault() != null)
			{
				this.Priorities = new Dictionary<FlowPriority, string>();
				// Disabled is left out of the priority choices.
				foreach (var p in ((FlowPriority[])Enum.GetValues(typeof(FlowPriority))).Where(x => x != FlowPriority.Disabled))
				{
					this.Priorities.Add(p, Enum.GetName(typeof(FlowPriority), p));
				}
			}
			
			this.FwActions = Enum.GetValues(typeof(FwAction)).Cast<FwAction>().ToList();
			//remove NotSpecified as it is not supported by GUI
			this.FwActions.Remove(FwAction.NotSpecified);
			//DropIfProcNull is kept only when the edited rule already uses it
			if (!(this.RuleToEdit is FwRuleVM fwRule && fwRule.Action == FwAction.DropIfProcNull))
				this.FwActions.Remove(FwAction.DropIfProcNull);

			this.Directions = Enum.GetValues(typeof(RuleDir)).Cast<RuleDir>().ToList();

			// The SelectedRule setter can call InitResetCondition, which uses
			// TimeCondTypes.First(), so InitTimeCondTypes must run before this line.
			this.SelectedRule = this.Rules.First();
			if (this.SelectedFilter == null)
				this.SelectedFilter = this.Filters.FirstOrDefault(x => x.Filter.Model.Id == "{2bc7c021-b058-45dc-b22f-73d8e10e3fef}");

			// With a single candidate, the rule type selector is disabled, so an edited or
			// passed-in rule keeps its type.
			this.IsRuleTypeEnabled = this.Rules.Count > 1;
		}

		private void InitTimeCondTypes()
		{
			this.TimeCondTypes = new List<Modules.RuleEditor.TimeCondTypeVM>();
			// The first entry has no type and stands for "no reset condition"; the rest are one
			// per TimeConditionType.
			this.TimeCondTypes.Add(new Modules.RuleEditor.TimeCondTypeVM(null, null));
			foreach (var x in Enum.GetValues(typeof(TimeConditionType)).Cast<TimeConditionType>())
			{
				this.TimeCondTypes.Add(new Modules.RuleEditor.TimeCondTypeVM(x, this));
			}
		}

		private void InitFilters()
		{
			this.Filters = new ObservableCollection<FilterSelectItem>(Client.Filters.Where(x => x.IsZone || x.IsAny).Select(x => new FilterSelectItem(x)).ToList());
		}
		#endregion


		#region Methods

		public void Save(RuleTableVM ruleTable)
		{
			if (this.SelectedRule == null)
				throw new ArgumentNullException(nameof(this.SelectedRule));


			// A zone is saved only while IsZoneAllowed holds.
			var zone = IsZoneAllowed ? this.SelectedZone : null;

			//deep clone

			var rule = ObjectCloner.BinaryClone(this.SelectedRule.Model);
			// Save works on a binary clone of the selected model, not on the instance bound to the
			// view.
			var quotaRule = rule as QuotaRule;
			if (quotaRule != null && ruleTable != null)
			{
				// The overflow list is rebuilt from the rule table's current rules, replacing any
				// previous Ids; without a table it is kept as it is.
				quotaRule.OnOverflowRules.Clear();
				foreach (var r in ruleTable.RuleSource)
				{
					quotaRule.OnOverflowRules.Add(r.Model.Id);
				}
			}


			// When the second item of the tuple SaveRule returns is true, IsNewFilter is set
			// below.
			var res = Modules.RuleEditor.RuleEditorHelper.SaveRule(this.Client, this.SelectedFilter, rule, zone);

			if (ParentQuota != null)
			{
				//insert this rule into overflows of parent quota

				var parentRule = ObjectCloner.BinaryClone(ParentQuota.Model);

				// The id is the saved rule's (the service gives a new rule its id), added only once.
				if (!parentRule.OnOverflowRules.Contains(res.ruleModel.Id))
				{
					// The copy with the added Id is sent through UpdateRule; ParentQuota's own
					// model is not changed here.
					parentRule.OnOverflowRules.Add(res.ruleModel.Id);
					Client.Model.UpdateRule(parentRule);
				}


			}

			if (res.Item2)
				IsNewFilter = true;


			// Table changes are applied as deletions, then updates, then new rules. The new rules
			// are saved under the same filter and zone, with IsEnabled set from the quota's
			// IsOverflow.
			if (quotaRule != null && ruleTable != null)
			{
				foreach (var x in ruleTable.GetDeletedRules())
				{
					this.Client.Model.RemoveRule(x.Model);
				}

				foreach (var x in ruleTable.GetUpdatedRules())
				{
					this.Client.Model.UpdateRule(x.Model);
				}

				foreach (var x in ruleTable.GetAddedRules())
				{
					x.IsEnabled = quotaRule.IsOverflow;
					Modules.RuleEditor.RuleEditorHelper.SaveRule(this.Client, this.SelectedFilter, x.Model, zone);
				}
			}
		}

		public void SetParentQuota(QuotaRuleVM parentQuota)
		{
			this.ParentQuota = parentQuota;
			// Under a parent quota, only limit and firewall rules remain as candidates, and the
			// first one is selected.
			this.Rules.RemoveAll(x => !(x is LimitRuleVM) && !(x is FwRuleVM));
			this.SelectedRule = this.Rules.FirstOrDefault();
		}

		#endregion

	}
}
