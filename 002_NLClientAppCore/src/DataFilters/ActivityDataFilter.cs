/*
 * Decides which rows of an activity tree stay visible by turning the current filter settings into
 * a list of per-node match functions. Checkbox-style properties add or remove single values in the
 * category lists, and an empty list means that category does not filter. A change clears the
 * cached function list, so FilterMatchFunctions rebuilds it on the next read. Each function
 * returns true to keep a node, false to reject it, or null when the node kind lies outside its
 * concern. Text search is handled by static IsMatch overloads, one per node kind.
 */
using System.Linq;
using System.Collections.Generic;

using NetLimiter.Service;

using NLClientApp.Core.TreeListView;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Core.DataFilters
{
	public class ActivityDataFilter : DataFilter
	{
		/// <summary>
		/// Cached match functions; null means stale, and FilterMatchFunctions rebuilds the list
		/// when it next reads it.
		/// </summary>
		private List<FilterMatchFun> _funs;

		/// <summary>
		/// Selected values per category. Within one list the values are alternatives, so a node
		/// passes if its own value is any of them.
		/// </summary>
		private List<ConnectionType> _cnnTypes = new List<ConnectionType>();
		private List<bool> _hasCnns = new List<bool>();
		private List<byte> _ipProtos = new List<byte>();
		private List<AppNodeType> _appNodeTypes = new List<AppNodeType>();
		private List<HasRuleState> _hasRuleStates = new List<HasRuleState>();

		/// <summary>
		/// Kind of application row, as derived by GetAppNodeType; None marks nodes that the
		/// app-type test does not judge.
		/// </summary>
		public enum AppNodeType
		{
			None,
			Filter,
			DestkopApp,
			StoreApp,
			Svc
		}

		/// <summary>
		/// Rule status of an activity node, as given by GetHasRuleState; None marks nodes that are
		/// not activity nodes.
		/// </summary>
		public enum HasRuleState
		{
			None,
			NoRules,
			Inactive,
			Active
		}

		#region Filter Values
		/// <summary>
		/// Each filter value reports whether its value is in the matching list, and passes any set
		/// request to SetList for that list.
		/// </summary>
		[FilterValue]
		public bool CnnType_Listen
		{
			get => _cnnTypes.Contains(ConnectionType.Listen);
			set => SetList(value, ConnectionType.Listen, _cnnTypes);
		}
		[FilterValue]
		public bool CnnType_Accept
		{
			get => _cnnTypes.Contains(ConnectionType.Accept);
			set => SetList(value, ConnectionType.Accept, _cnnTypes);
		}
		[FilterValue]
		public bool CnnType_Connect
		{
			get => _cnnTypes.Contains(ConnectionType.Connect);
			set => SetList(value, ConnectionType.Connect, _cnnTypes);
		}

		[FilterValue]
		public bool HasCnns_True
		{
			get => _hasCnns.Contains(true);
			set => SetList(value, true, _hasCnns);
		}
		[FilterValue]
		public bool HasCnns_False
		{
			get => _hasCnns.Contains(false);
			set => SetList(value, false, _hasCnns);
		}

		[FilterValue]
		public bool AppNodeType_Filter
		{
			get => _appNodeTypes.Contains(AppNodeType.Filter);
			set => SetList(value, AppNodeType.Filter, _appNodeTypes);
		}
		[FilterValue]
		public bool AppNodeType_DesktopApp
		{
			get => _appNodeTypes.Contains(AppNodeType.DestkopApp);
			set => SetList(value, AppNodeType.DestkopApp, _appNodeTypes);
		}
		[FilterValue]
		public bool AppNodeType_StoreApp
		{
			get => _appNodeTypes.Contains(AppNodeType.StoreApp);
			set => SetList(value, AppNodeType.StoreApp, _appNodeTypes);
		}
		[FilterValue]
		public bool AppNodeType_Svc
		{
			get => _appNodeTypes.Contains(AppNodeType.Svc);
			set => SetList(value, AppNodeType.Svc, _appNodeTypes);
		}

		[FilterValue]
		public bool HasRuleState_NoRules
		{
			get => _hasRuleStates.Contains(HasRuleState.NoRules);
			set => SetList(value, HasRuleState.NoRules, _hasRuleStates);
		}
		[FilterValue]
		public bool HasRuleState_Inactive
		{
			get => _hasRuleStates.Contains(HasRuleState.Inactive);
			set => SetList(value, HasRuleState.Inactive, _hasRuleStates);
		}
		[FilterValue]
		public bool HasRuleState_Active
		{
			get => _hasRuleStates.Contains(HasRuleState.Active);
			set => SetList(value, HasRuleState.Active, _hasRuleStates);
		}
		#endregion

		/// <summary>
		/// The filter counts as active when search text is present or any category list has a
		/// selection.
		/// </summary>
		protected override bool GetIsFiltered()
		{
			return (SearchString?.IsEmpty == false || 
				_cnnTypes.Any() ||
				_appNodeTypes.Any() ||
				_hasRuleStates.Any() ||
				_hasCnns.Any());
		}

		protected override void OnChanged()
		{
			// The cache is dropped before notifying, so listeners that read FilterMatchFunctions
			// get a list built from the new settings.
			_funs = null;
			base.OnChanged();
		}

		public List<FilterMatchFun> FilterMatchFunctions
		{
			get
			{
				// Functions are added in a fixed order: search, connection type, has-connections,
				// app node type, rule state. A category with nothing selected is left out
				// entirely.
				if (_funs == null)
				{
					_funs = new List<FilterMatchFun>();
					if (!SearchString.IsEmpty)
						_funs.Add(IsMatch_Search);
					if (_cnnTypes.Any())
						_funs.Add(IsMatch_CnnTypes);
					if (_hasCnns.Any())
						_funs.Add(IsMatch_HasCnns);
					if (_appNodeTypes.Any())
						_funs.Add(IsMatch_AppNodeTypes);
					if (_hasRuleStates.Any())
						_funs.Add(IsMatch_HasRuleStates);
				}
				return _funs;
			}
		}

		/// <summary>
		/// Tries the search text against whichever node kind this is. A hit returns true, but a
		/// miss returns null rather than false, so this test alone never rejects a node.
		/// </summary>
		public bool? IsMatch_Search(TreeListViewNode node)
		{
			if (node is CnnActivityNode cnnNode)
			{
				if (IsMatch(cnnNode, SearchString))
					return true;
			}
			if (node is InstActivityNode instNode)
			{
				if (IsMatch(instNode, SearchString))
					return true;
			}
			if (node is AppActivityNode appNode)
			{
				if (IsMatch(appNode, SearchString))
					return true;
			}
			if (node is FltActivityNode fltNode)
			{
				if (IsMatch(fltNode, SearchString))
					return true;
			}
			if (node is PackageActivityNode packNode)
			{
				if (IsMatch(packNode, SearchString))
					return true;
			}

			return null;
		}

		/// <summary>
		/// Judges only connection rows. With just Listen selected, a Connect connection returns
		/// false and a Listen one returns true; every other node returns null.
		/// </summary>
		public bool? IsMatch_CnnTypes(TreeListViewNode node)
		{
			if (node is CnnActivityNode cnnNode)
			{
				if (!_cnnTypes.Contains(cnnNode.CnnNode.CnnType))
					return false;
				return true;
			}
			return null;
		}

		/// <summary>
		/// Compares IsOnline of every activity node except the top one with the selected values.
		/// For example, with only HasCnns_False set, an online app returns false. Non-activity
		/// nodes and top nodes return true.
		/// </summary>
		public bool? IsMatch_HasCnns(TreeListViewNode node)
		{
			if (node is ActivityNode activityNode && !(node is TopActivityNode))
			{
				if (!_hasCnns.Contains(activityNode.IsOnline))
					return false;
				return true;
			}
			return true;
		}

		public bool? IsMatch_AppNodeTypes(TreeListViewNode node)
		{
			var appNodeType = GetAppNodeType(node);
			if (appNodeType == AppNodeType.None)
				return null;
			return _appNodeTypes.Contains(appNodeType);
		}

		public bool? IsMatch_HasRuleStates(TreeListViewNode node)
		{
			var hasRuleState = GetHasRuleState(node);
			if (hasRuleState == HasRuleState.None)
				return null;
			return _hasRuleStates.Contains(hasRuleState);
		}

		/// <summary>
		/// A node with rules reports Active when HasActiveRule is set and Inactive otherwise; a
		/// node without rules reports NoRules.
		/// </summary>
		private HasRuleState GetHasRuleState(TreeListViewNode node)
		{
			if (node is ActivityNode activityNode)
			{
				if (activityNode.RuleInfo.RuleInfo.HasRules)
				{
					if (activityNode.RuleInfo.RuleInfo.HasActiveRule)
						return HasRuleState.Active;
					else
						return HasRuleState.Inactive;
				}
				else
					return HasRuleState.NoRules;
			}
			return HasRuleState.None;
		}

		/// <summary>
		/// Filter rows map to Filter. App rows are classed by the SID of their AppId, and an empty
		/// SID or one that is neither a store nor a service SID counts as DestkopApp.
		/// </summary>
		private AppNodeType GetAppNodeType(TreeListViewNode node)
		{
			if (node is FltActivityNode)
				return AppNodeType.Filter;
			else if (node is AppActivityNode appNode)
			{
				if (appNode.AppNode.App.AppId.IsSidEmpty)
					return AppNodeType.DestkopApp;
				else if (appNode.AppNode.App.AppId.Sid.IsStoreAppSid)
					return AppNodeType.StoreApp;
				else if (appNode.AppNode.App.AppId.Sid.IsServiceSid)
					return AppNodeType.Svc;
				else
					return AppNodeType.DestkopApp;
			}
			else
				return AppNodeType.None;
		}

		/// <summary>
		/// Checks the connection's fields in turn (protocol text and name, local and remote port
		/// and address, domain, country, town, country code) and returns true on the first hit.
		/// </summary>
		public static bool IsMatch(CnnActivityNode node, SearchStringParser searchString)
		{
			if (node == null || searchString == null || searchString.IsEmpty)
				return false;

			if (searchString.Search(node.CnnNode?.ProtoStr))
				return true;
			if (searchString.Search(node.CnnNode?.Model?.Protocol.ToString()))
				return true;
			if (searchString.Search(node.CnnNode?.LocalPort.ToString()))
				return true;
			if (searchString.Search(node.CnnNode?.LocalAddress?.ToString()))
				return true;
			if (searchString.Search(node.CnnNode?.RemotePort.ToString()))
				return true;
			if (searchString.Search(node.CnnNode?.RemoteAddress?.ToString()))
				return true;
			if (searchString.Search(node.CnnNode?.DomainName))
				return true;
			if (searchString.Search(node.CnnNode?.Country))
				return true;
			if (searchString.Search(node.CnnNode?.Town))
				return true;
			if (searchString.Search(node.CnnNode?.CountryCode))
				return true;

			return false;
		}

		public static bool IsMatch(InstActivityNode node, SearchStringParser searchString)
		{
			if (node == null || searchString == null || searchString.IsEmpty)
				return false;

			if (searchString.Search(node.InstNode?.ProcessId.ToString()))
				return true;
			return false;
		}

		/// <summary>
		/// Application rows reuse the application filter's matching on the underlying app.
		/// </summary>
		public static bool IsMatch(AppActivityNode node, SearchStringParser searchString)
		{
			if (node == null || searchString == null || searchString.IsEmpty)
				return false;
			return DataFilters.AppDataFilter.IsMatch(node.AppNode?.App, searchString);
		}

		/// <summary>
		/// Package rows are matched through their filter node, the same way as the filter rows
		/// below.
		/// </summary>
		public static bool IsMatch(PackageActivityNode node, SearchStringParser searchString)
		{
			if (node == null || searchString == null || searchString.IsEmpty)
				return false;
			return DataFilters.FilterDataFilter.IsMatch(node.FltNode?.Filter, searchString);
		}

		public static bool IsMatch (FltActivityNode node, SearchStringParser searchString)
		{
			if (node == null || searchString == null || searchString.IsEmpty)
				return false;
			return DataFilters.FilterDataFilter.IsMatch(node.FltNode?.Filter, searchString);
		}
	}
}
