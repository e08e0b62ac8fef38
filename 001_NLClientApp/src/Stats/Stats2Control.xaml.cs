/*
 * Shows traffic statistics for the node picked in the main view: a bar chart of download and
 * upload per time period, plus tables of apps, addresses, ports, users and countries. A selection
 * becomes a StatsItemData, then a filter, then a Stats2Query sent to the active client. Query
 * updates are queued on DataUpdater_QueryResults, and each loaded batch goes through OnResult,
 * which merges it into per-key dictionaries and redraws on the UI thread. New addresses are queued
 * on DataUpdater_Location, whose answers fill in locations and rebuild the country list. Only one
 * query runs at a time; a newer request waits in _newSelectedItem until the running one finishes.
 */
using CoreLib.IPTools;
using Locktime.Wpf.Controls;
using Locktime.Wpf.Theming;
using Nager.Country;
using NetLimiter.Service;
using NLClientApp.CnnHistory;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLClientApp.MainWindow;
using NLClientApp.MainWindow.ExceptionWindow;
using NLClientApp.Modules.CnnInfo;
using NLClientApp.Stats.TimeSelector;
using NLog;
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NLClientApp.Stats;

public partial class Stats2Control : UserControl, IModule, INotifyPropertyChanged
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Node from the main view that the statistics are shown for. ActivityNode wrappers are
	/// unwrapped before it is stored.
	/// </summary>
	private object _selectedNode;

	/// <summary>
	/// Selection that arrived while the control was hidden. Stats2Control_Loaded or
	/// OnIsShownChanged applies it later.
	/// </summary>
	private object _preSelectedNode;

	/// <summary>
	/// Query whose updates are accepted. Its Name is also the stamp on DataUpdater_QueryResults
	/// tasks. EndQuery and the error paths set it to null.
	/// </summary>
	private Stats2Query _curQuery;

	/// <summary>
	/// Time range of the last started query. The export uses it to build file names.
	/// </summary>
	private StatsQueryTime _curTimePeriod;

	/// <summary>
	/// Peak per-period download of the latest batch. Together with _maxValOut it picks the chart
	/// units in UpdateUIWithNewData.
	/// </summary>
	private double _maxValIn;

	private double _maxValOut;

	/// <summary>
	/// Sum of the latest batch's period values. It is the denominator for app percentages and is
	/// passed to every AddResultValue call.
	/// </summary>
	private double _totalIn;

	private double _totalOut;

	private ListSortDirection _sortDirection;

	private GridViewColumnHeader _sortColumn;

	private bool _isBits;

	/// <summary>
	/// Item the next query is built from. GetStats does nothing while it is null.
	/// </summary>
	private StatsItemData _selectedItem;

	/// <summary>
	/// Item requested while a query was still running. It is started once that query's finished
	/// batch has been loaded.
	/// </summary>
	private StatsItemData _newSelectedItem;

	/// <summary>
	/// Non-null from StartQuery until the query ends. GetStats uses it to choose between starting a
	/// query and parking the request.
	/// </summary>
	private StatsItemData _processedItem;

	private StatsItemData _appNodeItem;

	private StatsItemData _cnnNodeItem;

	/// <summary>
	/// Item to return to when leaving inspect mode. It is captured only by the first InspectSid of
	/// a chain, so nested inspects still return to the node item.
	/// </summary>
	private StatsItemData _savedNodeItem;

	private StatsItemData _inspectItem;

	private bool _isIpsSelected;

	private string _tbTimePeriod;

	private StatsSubViewType _selectedSubView;

	/// <summary>
	/// Serialises GetStats, so two callers cannot both see no running query and both start one.
	/// </summary>
	private object _lock = new object();

	private StatsTimeStep _curTimeStep = StatsTimeStep.Step4;

	/// <summary>
	/// Periods of the last drawn chart, kept for the time CSV export.
	/// </summary>
	private List<Stats2ResultDataTime> ResultTimeData;

	/// <summary>
	/// Sort order set aside while a query runs, and restored when sorting is enabled again.
	/// </summary>
	private SortDescriptionCollection _savedSortDescriptions = new SortDescriptionCollection();

	private TimeSelectorVM _timeSelector;

	public WrapSelectorVM<NetSelectorType> NetSelector { get; } = new WrapSelectorVM<NetSelectorType>(0);

	/// <summary>
	/// Starts on the Apps tab. Tab indices 0 to 4 are apps, addresses, ports, users and countries,
	/// matching UpdateSelectedSubViewData and the header updates in OnResult.
	/// </summary>
	public WrapSelectorVM<StatsSubViewType> StatsSubViewSelector { get; } = new WrapSelectorVM<StatsSubViewType>((int)StatsSubViewType.Apps);

	private ICountryProvider _countryProvider = new CountryProvider();

	private bool _wasLoaded;

	/// <summary>
	/// Whether the hosting window shows the module. While false, the SelectedNode setter only
	/// stores the request in _preSelectedNode.
	/// </summary>
	private bool IsShown;

	private string _topNodeName = "";

	public IpDataUpdater DataUpdater_Location = new IpDataUpdater(1);

	public IpDataUpdater DataUpdater_QueryResults = new IpDataUpdater(1);

	/// <summary>
	/// Stamp on location lookups for the current result set. It is replaced on each reset, so
	/// answers for earlier queries fail the check in _updater_DataAcquired.
	/// </summary>
	private string _currentUpdaterStamp = "";

	public ObservableCollection<StatsItemData> StatsListViewItems { get; set; } = new ObservableCollection<StatsItemData>();


	/// <summary>
	/// Unit chosen from the download peak. The left axis tick formatter reads it.
	/// </summary>
	private StatsUnits unitIn;

	private StatsUnits unitOut;

	/// <summary>
	/// Guards SelectedNode and IsShown changes. OnIsShownChanged re-enters the setter while holding
	/// it, which C# lock allows on the same thread.
	/// </summary>
	private object _selectedNodeLock = new object();

	/// <summary>
	/// Per-query app rows keyed by the result's internal id. OnQueryReset clears this list and its
	/// siblings when a new query's first batch arrives.
	/// </summary>
	private Dictionary<ushort, StatsItemData> AppList = new Dictionary<ushort, StatsItemData>();

	private Dictionary<ushort, StatsItemData> UserList = new Dictionary<ushort, StatsItemData>();

	private Dictionary<ushort, StatsItemData> PortList = new Dictionary<ushort, StatsItemData>();

	/// <summary>
	/// Address rows. OnResult, CreateCountryList and the location callback take lock (IpList)
	/// around their access.
	/// </summary>
	private Dictionary<System.Net.IPAddress, StatsItemData> IpList = new Dictionary<System.Net.IPAddress, StatsItemData>();

	/// <summary>
	/// Countries keyed by location country code. Addresses with no location share one entry, keyed
	/// by the value CreateCountryList uses when IpLocation is null.
	/// </summary>
	private Dictionary<string, StatsItemData> CountryList = new Dictionary<string, StatsItemData>();

	/// <summary>
	/// Rows of the selected tab. ReFillSubViewTable copies them into StatsListViewItems.
	/// </summary>
	private List<StatsItemData> _SubViewList;

	/// <summary>
	/// Screen DPI divided by 96. It is set in the constructor and scales chart line widths and
	/// fonts.
	/// </summary>
	private float ScalingFx = 1f;

	/// <summary>
	/// Counts queued location lookups. It is zeroed on reset.
	/// </summary>
	private int IpTaskCounter;

	private List<Stats2ResultDataTime> TimePeriods = new List<Stats2ResultDataTime>();

	/// <summary>
	/// Set by StartQuery so that the first batch of the new query clears the old lists in
	/// OnQueryReset, which sets it back to false.
	/// </summary>
	private bool QueryWasReset;

	private bool IsBits
	{
		get
		{
			return _isBits;
		}
		set
		{
			if (_isBits != value)
			{
				_isBits = value;
			}
		}
	}

	/// <summary>
	/// Raises SelectedItemName. InspectSid writes the field directly, which skips this
	/// notification.
	/// </summary>
	private StatsItemData SelectedItem
	{
		get
		{
			return _selectedItem;
		}
		set
		{
			_selectedItem = value;
			OnPropertyChanged("SelectedItemName");
		}
	}

	/// <summary>
	/// Setting it also raises the breadcrumb name and the app and top button states, since those
	/// getters read the field.
	/// </summary>
	public StatsItemData AppNodeItem
	{
		get
		{
			return _appNodeItem;
		}
		set
		{
			_appNodeItem = value;
			OnPropertyChanged("AppNodeItem");
			OnPropertyChanged("AppNodeName");
			OnPropertyChanged("IsTBAppNodeBtnVisible");
			OnPropertyChanged("IsTBTopNodeBtnVisible");
			OnPropertyChanged("IsTBTopNodeBtnEnabled");
		}
	}

	public StatsItemData CnnNodeItem
	{
		get
		{
			return _cnnNodeItem;
		}
		set
		{
			_cnnNodeItem = value;
			OnPropertyChanged("CnnNodeItem");
			OnPropertyChanged("CnnNodeName");
			OnPropertyChanged("IsTBCnnNodeBtnVisible");
			OnPropertyChanged("IsTBAppNodeBtnEnabled");
		}
	}

	/// <summary>
	/// Inspect mode changes which name and buttons the breadcrumb shows. For that reason it raises
	/// the same dependents as AppNodeItem and CnnNodeItem, plus the back button state.
	/// </summary>
	public StatsItemData InspectNodeItem
	{
		get
		{
			return _inspectItem;
		}
		set
		{
			_inspectItem = value;
			OnPropertyChanged("AppNodeItem");
			OnPropertyChanged("AppNodeName");
			OnPropertyChanged("IsTBCnnNodeBtnVisible");
			OnPropertyChanged("IsTBAppNodeBtnVisible");
			OnPropertyChanged("IsTBAppNodeBtnEnabled");
			OnPropertyChanged("IsTBTopNodeBtnVisible");
			OnPropertyChanged("IsTBTopNodeBtnEnabled");
			OnPropertyChanged("IsBackToNodeStatsBtnEnabled");
		}
	}

	public bool IsIpsSelected
	{
		get
		{
			return _isIpsSelected;
		}
		set
		{
			if (_isIpsSelected != value)
			{
				_isIpsSelected = value;
				OnPropertyChanged("IsIpsSelected");
			}
		}
	}

	/// <summary>
	/// App breadcrumb is clickable when a connection item sits below it and nothing is being
	/// inspected.
	/// </summary>
	public bool IsTBAppNodeBtnEnabled
	{
		get
		{
			return _cnnNodeItem != null && _inspectItem == null;
		}
	}

	/// <summary>
	/// Top button is enabled under an app item unless the whole host (type All) is already being
	/// inspected.
	/// </summary>
	public bool IsTBTopNodeBtnEnabled
	{
		get
		{
			return _appNodeItem != null && (_inspectItem == null || _inspectItem.Type != StatsItemType.All);
		}
	}

	/// <summary>
	/// Back is possible while inspecting anything but the whole host, or while inspecting the whole
	/// host from below an app item.
	/// </summary>
	public bool IsBackToNodeStatsBtnEnabled
	{
		get
		{
			return _inspectItem != null && (_inspectItem.Type != StatsItemType.All || _appNodeItem != null);
		}
	}

	/// <summary>
	/// In inspect mode the app breadcrumb shows the inspected item unless that item is the whole
	/// host.
	/// </summary>
	public bool IsTBAppNodeBtnVisible
	{
		get
		{
			if (_inspectItem != null)
			{
				return _inspectItem.Type != StatsItemType.All;
			}
			return _appNodeItem != null;
		}
	}

	public bool IsTBCnnNodeBtnVisible
	{
		get
		{
			return _cnnNodeItem != null && _inspectItem == null;
		}
	}

	public string TBTimePeriod
	{
		get
		{
			return _tbTimePeriod;
		}
		set
		{
			if (value != _tbTimePeriod)
			{
				_tbTimePeriod = value;
				OnPropertyChanged("TBTimePeriod");
			}
		}
	}

	public string TopNodeName
	{
		get
		{
			return _topNodeName;
		}
		set
		{
			if (value != _topNodeName)
			{
				_topNodeName = value;
				OnPropertyChanged("TopNodeName");
			}
		}
	}

	/// <summary>
	/// Inspected item's name takes precedence over the app node's, matching IsTBAppNodeBtnVisible.
	/// </summary>
	public string AppNodeName
	{
		get
		{
			if (_inspectItem != null)
			{
				return _inspectItem.Name;
			}
			if (_appNodeItem != null)
			{
				return _appNodeItem.Name;
			}
			return "";
		}
	}

	public string CnnNodeName
	{
		get
		{
			if (_cnnNodeItem != null)
			{
				return _cnnNodeItem.Name;
			}
			return "";
		}
	}

	public string SelectedItemName
	{
		get
		{
			if (_selectedItem != null)
			{
				return _selectedItem.Name;
			}
			return "";
		}
	}

	/// <summary>
	/// Column header texts depend on the tab, so a change raises all four header properties.
	/// </summary>
	private StatsSubViewType SelectedSubView
	{
		get
		{
			return _selectedSubView;
		}
		set
		{
			if (value != _selectedSubView)
			{
				_selectedSubView = value;
				OnPropertyChanged("PrimaryColummHeaderName");
				OnPropertyChanged("PrimaryColummHeaderNameTT");
				OnPropertyChanged("SecondaryColummHeaderName");
				OnPropertyChanged("SecondaryColummHeaderNameTT");
			}
		}
	}

	/// <summary>
	/// Created on first read, with its change event hooked to GetStats. StartQuery and
	/// BarChart_LeftClickedPlottable use the _timeSelector field directly, so this getter must have
	/// run before either of them.
	/// </summary>
	public TimeSelectorVM TimeSelector
	{
		get
		{
			if (_timeSelector == null)
			{
				_timeSelector = new TimeSelectorVM(TimeSelectorItemType.ValueHour, TimeSelectorItemType.LastHour);
				_timeSelector.TimeSelectionChanged += OnTimeSelectionChanged;
			}
			return _timeSelector;
		}
	}

	private void OnTimeSelectionChanged(object sender, EventArgs e)
	{
		GetStats();
	}

	/// <summary>
	/// Header texts also head the export CSV files. A value outside the five tabs yields a fixed
	/// fallback text.
	/// </summary>
	private string GetPrimaryColummHeaderName(StatsSubViewType subView)
	{
		switch (subView)
		{
		case StatsSubViewType.Apps:
			return LangExtension.GetString("CnnHistHdrAppName");
		case StatsSubViewType.Ips:
			return LangExtension.GetString("StatsSubViewColDomainIp");
		case StatsSubViewType.Ports:
			return LangExtension.GetString("StatsSubViewColPortNumber");
		case StatsSubViewType.Users:
			return LangExtension.GetString("StatsSubViewColUserName");
		case StatsSubViewType.Countries:
			return LangExtension.GetString("StatsSubViewColCountry");
		default:
			return "unknown type";
		}
	}

	public string PrimaryColummHeaderName => GetPrimaryColummHeaderName(SelectedSubView);

	/// <summary>
	/// Tooltip built from the same resource strings as PrimaryColummHeaderName.
	/// </summary>
	public string PrimaryColummHeaderNameTT
	{
		get
		{
			return SelectedSubView switch
			{
				StatsSubViewType.Apps => LangExtension.GetString("CnnHistHdrAppName"), 
				StatsSubViewType.Ips => LangExtension.GetString("StatsSubViewColDomainIp"), 
				StatsSubViewType.Ports => LangExtension.GetString("StatsSubViewColPortNumber"), 
				StatsSubViewType.Users => LangExtension.GetString("StatsSubViewColUserName"), 
				StatsSubViewType.Countries => LangExtension.GetString("StatsSubViewColCountry"), 
				_ => "unknown type", 
			};
		}
	}

	private string GetSecondaryColummHeaderName(StatsSubViewType subView)
	{
		switch (subView)
		{
		case StatsSubViewType.Apps:
			return LangExtension.GetString("StatsSubViewColExecutable");
		case StatsSubViewType.Ips:
			return LangExtension.GetString("CnnHistHdrLocation");
		case StatsSubViewType.Ports:
			return LangExtension.GetString("StatsSubViewColDescription");
		case StatsSubViewType.Users:
			return LangExtension.GetString("StatsSubViewColUserSid");
		case StatsSubViewType.Countries:
			return LangExtension.GetString("StatsSubViewColRegionContinent");
		default:
			return "unknown type";
		}
	}

	public string SecondaryColummHeaderName => GetSecondaryColummHeaderName(SelectedSubView);

	public string SecondaryColummHeaderNameTT
	{
		get
		{
			return SelectedSubView switch
			{
				StatsSubViewType.Apps => LangExtension.GetString("StatsSubViewColExecutable"), 
				StatsSubViewType.Ips => LangExtension.GetString("CnnHistHdrLocation"), 
				StatsSubViewType.Ports => LangExtension.GetString("StatsSubViewColDescription"), 
				StatsSubViewType.Users => LangExtension.GetString("StatsSubViewColUserSid"), 
				StatsSubViewType.Countries => LangExtension.GetString("StatsSubViewColRegionContinent"), 
				_ => "unknown type", 
			};
		}
	}

	/// <summary>
	/// Keeps following the main view's selection between OnStarted and OnStopped.
	/// </summary>
	private void OnSelectedNodeChanged(object sender, EventArgs e)
	{
		SelectedNode = MainVM.Current.SelectedNode;
	}

	/// <summary>
	/// Turns a node into the item a query is filtered by, and as a side effect sets the breadcrumb
	/// items. App and instance nodes of forwarded traffic become Forward items. A connection node
	/// gives an AppIp item plus separate App and Ip items for the two breadcrumbs. Filter and
	/// Forward items replace AppNodeItem but leave CnnNodeItem as it was. A node that matches
	/// nothing gets type All, so the query covers the whole host.
	/// </summary>
	private StatsItemData GetItemFromNode(object node)
	{
		NLAppNodeVM appNode = node as NLAppNodeVM;
		AppVM appVM = node as AppVM;
		NLInstNodeVM instNode = node as NLInstNodeVM;
		NLCnnNodeVM cnnNode = node as NLCnnNodeVM;
		NLFltNodeVM fltNode = node as NLFltNodeVM;
		FilterVM filterVM = node as FilterVM;
		AppId appId = null;
		CoreLib.Net.IPAddress ipAddress = null;
		Filter filter = null;
		string domain = null;
		string appName = null;
		bool isForward = false;
		StatsItemData statsItemData = new StatsItemData();
		if (appNode != null)
		{
			if (appNode.AppNode.IsForward)
			{
				isForward = true;
			}
			else
			{
				appId = appNode.AppNode.AppId;
				// App name comes from the active client's app info. It is null when the client
				// knows no such app.
				AppVM appInfo = MainVM.Current.ActiveClient.GetAppInfo(appId);
				appName = appInfo?.Name;
			}
		}
		else if (appVM != null)
		{
			appId = appVM.AppId;
			appName = appVM.Name;
		}
		else if (instNode != null)
		{
			if (instNode.Model.Parent.IsForward)
			{
				isForward = true;
			}
			else
			{
				appId = instNode.Model.Parent.AppId;
				AppVM appInfo = MainVM.Current.ActiveClient.GetAppInfo(appId);
				appName = appInfo?.Name;
			}
		}
		else if (cnnNode != null)
		{
			// A connection model is two Parent steps below the model holding the AppId, one more
			// step than for an instance node.
			appId = cnnNode.Model.Parent.Parent.AppId;
			AppVM appInfo = MainVM.Current.ActiveClient.GetAppInfo(appId);
			appName = appInfo?.Name;
			ipAddress = cnnNode.Model.RemoteAddress;
			domain = cnnNode.Model.DnsName;
		}
		else if (fltNode != null)
		{
			filter = fltNode.Filter.Model;
		}
		else if (filterVM != null)
		{
			filter = filterVM.Model;
		}
		// App plus address wins over either alone, so a connection node always becomes AppIp.
		if (appId != null && ipAddress != null)
		{
			statsItemData.Type = StatsItemType.AppIp;
			statsItemData.Ip = ipAddress.ToSystemNetAddress();
			statsItemData.Domain = domain;
			statsItemData.AppId = appId;
			statsItemData.AppName = appName;
			StatsItemData appItem = new StatsItemData();
			StatsItemData ipItem = new StatsItemData();
			appItem.Type = StatsItemType.App;
			appItem.AppId = appId;
			appItem.AppName = appName;
			ipItem.Type = StatsItemType.Ip;
			ipItem.Ip = ipAddress.ToSystemNetAddress();
			ipItem.Domain = domain;
			AppNodeItem = appItem;
			CnnNodeItem = ipItem;
		}
		else if (appId != null)
		{
			statsItemData.Type = StatsItemType.App;
			statsItemData.AppId = appId;
			statsItemData.AppName = appName;
			AppNodeItem = statsItemData;
			CnnNodeItem = null;
		}
		else if (ipAddress != null)
		{
			statsItemData.Type = StatsItemType.Ip;
			statsItemData.Ip = ipAddress.ToSystemNetAddress();
			statsItemData.Domain = domain;
			AppNodeItem = null;
			CnnNodeItem = statsItemData;
		}
		else if (filter != null)
		{
			statsItemData.Type = StatsItemType.Filter;
			statsItemData.Filter = filter;
			AppNodeItem = statsItemData;
		}
		else if (isForward)
		{
			statsItemData.Type = StatsItemType.Forward;
			AppNodeItem = statsItemData;
		}
		else
		{
			AppNodeItem = null;
			CnnNodeItem = null;
		}
		// No branch set a type, so it is still None. It is turned into All, for which
		// GetFilterFromItemData returns no filter.
		if (statsItemData.Type == StatsItemType.None)
		{
			statsItemData.Type = StatsItemType.All;
		}
		// NodeName is set only for NLNodeVM nodes; for other nodes it is null.
		statsItemData.NodeName = (node as NLNodeVM)?.Name;
		return statsItemData;
	}

	/// <summary>
	/// Builds the query filter for an item. All and None return null, so the query runs unfiltered
	/// unless StartQuery adds a network function. An Ip item uses an address range made from its
	/// single address. A Filter item works on the result of Clone rather than the node's own
	/// filter, because StartQuery may append a function to the returned filter. A type with no case
	/// here returns the new filter with no functions.
	/// </summary>
	private Filter GetFilterFromItemData(StatsItemData id)
	{
		if (id.Type == StatsItemType.All || id.Type == StatsItemType.None)
		{
			return null;
		}
		Filter filter = new Filter("Stats2QueryFilter-" + DateTime.Now.ToShortTimeString());
		switch (id.Type)
		{
		case StatsItemType.App:
			filter.Functions.Add(new FFAppIdEqual(id.AppId));
			break;
		case StatsItemType.Ip:
			filter.Functions.Add(new FFRemoteAddressInRange(new IPRangeFilterValue(CoreLib.Net.IPAddress.Create(id.Ip))));
			break;
		case StatsItemType.AppIp:
			filter.Functions.Add(new FFAppIdEqual(id.AppId));
			filter.Functions.Add(new FFRemoteAddressInRange(new IPRangeFilterValue(CoreLib.Net.IPAddress.Create(id.Ip))));
			break;
		case StatsItemType.Port:
			filter.Functions.Add(new FFRemotePortInRange(new PortRangeFilterValue(id.Port)));
			break;
		case StatsItemType.User:
			filter.Functions.Add(new FFUserEqual(Sid.FromString(id.UserSid)));
			break;
		case StatsItemType.Forward:
			filter.Functions.Add(new FFIsForwardTraffic());
			break;
		case StatsItemType.Filter:
			filter = id.Filter.Clone();
			break;
		}
		return filter;
	}

	/// <summary>
	/// Country rows are excluded, so a selected row counts only in the other tabs.
	/// LvItemList_SelectionChanged raises this property.
	/// </summary>
	public bool IsSubItemSelected
	{
		get
		{
			if (lvItemList.SelectedItem != null)
			{
				return SelectedSubView != StatsSubViewType.Countries;
			}
			return false;
		}
	}

	public object SelectedNode
	{
		get
		{
			return _selectedNode;
		}
		set
		{
			// Activity entries wrap the real node; the wrapper is unwrapped so that equality with
			// _selectedNode compares nodes.
			if (value is ActivityNode)
			{
				value = ((ActivityNode)value).Node;
			}
			lock (_selectedNodeLock)
			{
				if (_selectedNode == value)
				{
					return;
				}
				// While hidden, only the latest request is kept. It is replayed when the control
				// is shown and has loaded.
				if (!IsShown)
				{
					_preSelectedNode = value;
					return;
				}
				_selectedNode = value;
				// Without an active client nothing is queried, but _selectedNode is already
				// updated, so setting the same node again is ignored.
				if (MainVM.Current.ActiveClient != null)
				{
					TopNodeName = MainVM.Current.ActiveClient.HostName;
					// A new node leaves inspect mode. GetItemFromNode then rebuilds the breadcrumb
					// items before GetStats queries the new item.
					InspectNodeItem = null;
					SelectedItem = ((_selectedNode == null) ? null : GetItemFromNode(_selectedNode));
					GetStats();
				}
			}
		}
	}

	/// <summary>
	/// With ScalingFx 1.5 (144 DPI) these give line width 2, marker size 8 (7.5 rounded to even),
	/// tick font 18 and bar label font 15.
	/// </summary>
	private float LineWidth => (float)Math.Round(ScalingFx, 0);

	private float MarkerSize => (float)Math.Round(ScalingFx * 5f, 0);

	private float TickFontSize => (float)Math.Round(12f * ScalingFx, 0);

	private float BarValueFontSize => (float)Math.Round(10f * ScalingFx, 0);

	public Stats2Control()
	{
		InitializeComponent();
		// DPI is read from the desktop device context. ScalingFx must be set before
		// SetBarChartGraphics, which reads the scaled sizes.
		Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
		float dpiX = graphics.DpiX;
		ScalingFx = dpiX / 96f;
		SetBarChartGraphics();
		base.Loaded += Stats2Control_Loaded;
		base.DataContext = this;
	}

	/// <summary>
	/// Body runs once. If the control is shown, it applies a stored selection or the main view's
	/// current one. If nothing is selected afterwards, it queries the whole host as an All item in
	/// inspect mode.
	/// </summary>
	private void Stats2Control_Loaded(object sender, RoutedEventArgs e)
	{
		if (!_wasLoaded)
		{
			_wasLoaded = true;
			if (IsShown)
			{
				if (_preSelectedNode != null)
				{
					object selectedNode = _preSelectedNode;
					_preSelectedNode = null;
					SelectedNode = selectedNode;
				}
				else
				{
					SelectedNode = MainVM.Current.SelectedNode;
				}
				if (SelectedNode == null)
				{
					StatsItemData statsItemData = new StatsItemData();
					TopNodeName = (statsItemData.NodeName = MainVM.Current.ActiveClient.HostName);
					statsItemData.Type = StatsItemType.All;
					InspectNodeItem = (SelectedItem = statsItemData);
					GetStats();
				}
			}
		}
	}

	private void OnThemeChanged(object sender, EventArgs e)
	{
		SetGraphics();
	}

	/// <summary>
	/// Hooks updaters, settings, selection, theme and chart events, sets bit or byte mode, then
	/// takes the main view's selection if none is set. OnStopped removes the same handlers.
	/// </summary>
	public void OnStarted()
	{
		DataUpdater_Location.DataAcquired += _updater_DataAcquired;
		DataUpdater_QueryResults.DataAcquired += _resultLoader_DataAcquired;
		GeneralSettings.Default.ByteUnitsChanged += GeneralSettings_ByteUnitsChanged;
		MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
		StatsSubViewSelector.SelectionChanged += OnSubViewSelectionChanged;
		ThemeManager.Instance.ThemeChanged += OnThemeChanged;
		BarChart.LeftClicked += BarChart_LeftClickedPlottable;
		SetUnits();
		if (SelectedNode == null)
		{
			SelectedNode = MainVM.Current.SelectedNode;
		}
	}

	public void OnIsShownChanged(bool isShown)
	{
		lock (_selectedNodeLock)
		{
			if (IsShown != isShown)
			{
				IsShown = isShown;
				// A stored selection is applied here only after the first Loaded; before that,
				// Stats2Control_Loaded applies it.
				if (IsShown && _preSelectedNode != null && _wasLoaded)
				{
					object selectedNode = _preSelectedNode;
					_preSelectedNode = null;
					SelectedNode = selectedNode;
				}
			}
		}
	}

	public void OnStopped()
	{
		DataUpdater_Location.DataAcquired -= _updater_DataAcquired;
		DataUpdater_QueryResults.DataAcquired -= _resultLoader_DataAcquired;
		MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
		StatsSubViewSelector.SelectionChanged -= OnSubViewSelectionChanged;
		ThemeManager.Instance.ThemeChanged -= OnThemeChanged;
		GeneralSettings.Default.ByteUnitsChanged -= GeneralSettings_ByteUnitsChanged;
		BarChart.LeftClicked -= BarChart_LeftClickedPlottable;
		// Clearing the node after unhooking queries nothing, since GetStats ignores a null item.
		// While hidden, this only clears the pending selection.
		SelectedNode = null;
	}

	/// <summary>
	/// Handles location answers. Answers stamped for an earlier result set are ignored. The
	/// address's location and country are set under the IpList lock; a country code of "-" or a
	/// failing country lookup leaves CountryInfo null. Only tasks with an id above zero go on to
	/// rebuild the country list and its header. UI work is marshalled with Dispatcher.Invoke.
	/// </summary>
	private void _updater_DataAcquired(object sender, IpDataUpdaterEventArgs e)
	{
		if (e.Stamp != _currentUpdaterStamp)
		{
			return;
		}
		if (e.Type == IpDataUpdaterTaskType.Location)
		{
			lock (IpList)
			{
				IpList[e.Ip].IpLocation = e.Location;
				try
				{
					IpList[e.Ip].CountryInfo = ((e.Location != null && e.Location.CountryCode != "-") ? _countryProvider.GetCountry(e.Location.CountryCode) : null);
				}
				catch
				{
					IpList[e.Ip].CountryInfo = null;
				}
			}
			if (e.Id <= 0)
			{
				return;
			}
			CreateCountryList();
			string headerFormat = LangExtension.GetString("StatsSubViewHeaderCountries");
			// With Countries on screen, the table is rebuilt from the new CountryList. Otherwise
			// the address table is only refreshed, so new locations show in place.
			if (SelectedSubView == StatsSubViewType.Countries)
			{
				UpdateSelectedSubViewData();
				base.Dispatcher.Invoke(delegate
				{
					StatsSubViewSelector.SetNameForItem(4, string.Format(headerFormat, CountryList.Values.Count));
					ReFillSubViewTable();
					RedrawSubCharts();
				});
			}
			else
			{
				base.Dispatcher.Invoke(delegate
				{
					if (SelectedSubView == StatsSubViewType.Ips)
					{
						lvItemList.Items.Refresh();
					}
					StatsSubViewSelector.SetNameForItem(4, string.Format(headerFormat, CountryList.Values.Count));
				});
			}
		}
	}

	/// <summary>
	/// Short text labels a bar; long text gives the bucket's range. Example for Step2: a bucket
	/// starting at 10:20 gets short text 10:20 and long text 10:20 - 10:40 in the culture's short
	/// time. Day steps show the day number, month steps MM/yyyy and year steps the year. Steps
	/// without a case, such as Step6, which GetStatsTimeStep never returns, leave both ref strings
	/// at their previous values.
	/// </summary>
	private void FormatXAxisTimeDesc(DateTime dtStart, Stats2Query que, ref string shortDesc, ref string longDesc, int maxStrLen = 15)
	{
		switch (que.Time.Step)
		{
		case StatsTimeStep.Step4:
			shortDesc = dtStart.Hour.ToString();
			longDesc = dtStart.ToShortTimeString() + " - " + dtStart.AddHours(1.0).ToShortTimeString();
			break;
		case StatsTimeStep.Step0:
			shortDesc = dtStart.ToShortTimeString();
			longDesc = dtStart.ToShortTimeString() + " - " + dtStart.AddMinutes(10.0).ToShortTimeString();
			break;
		case StatsTimeStep.Step1:
			shortDesc = dtStart.ToShortTimeString();
			longDesc = dtStart.ToShortTimeString() + " - " + dtStart.AddMinutes(15.0).ToShortTimeString();
			break;
		case StatsTimeStep.Step2:
			shortDesc = dtStart.ToShortTimeString();
			longDesc = dtStart.ToShortTimeString() + " - " + dtStart.AddMinutes(20.0).ToShortTimeString();
			break;
		case StatsTimeStep.Step3:
			shortDesc = dtStart.ToShortTimeString();
			longDesc = dtStart.ToShortTimeString() + " - " + dtStart.AddMinutes(30.0).ToShortTimeString();
			break;
		case StatsTimeStep.Step5:
			shortDesc = dtStart.ToString("dd.");
			longDesc = dtStart.ToShortDateString();
			break;
		case StatsTimeStep.Step7:
			shortDesc = (longDesc = dtStart.ToString("MM/yyyy"));
			break;
		case StatsTimeStep.Step8:
			shortDesc = (longDesc = dtStart.Year.ToString());
			break;
		}
	}

	/// <summary>
	/// Thresholds are 2048, 2048×1024 and 2048×1024×1024. Example: a peak of 3,000,000 is above
	/// 2,097,152 but not above 2,147,483,648, so it gets Mega. Zero or small peaks get Single. The
	/// current IsBits flag is passed along.
	/// </summary>
	private StatsUnits GetChartMultiplier(double maxVal)
	{
		if (maxVal > 2147483648.0)
		{
			return new StatsUnits(StatsUnitsType.Giga, IsBits);
		}
		if (maxVal > 2097152.0)
		{
			return new StatsUnits(StatsUnitsType.Mega, IsBits);
		}
		if (maxVal > 2048.0)
		{
			return new StatsUnits(StatsUnitsType.Kilo, IsBits);
		}
		return new StatsUnits(StatsUnitsType.Single, IsBits);
	}

	/// <summary>
	/// Ranges longer than one day show dates only; shorter ones show date and time. The end is
	/// shown one second early, so a range from midnight to the next midnight prints as that day's
	/// midnight to 23:59.
	/// </summary>
	private string FormatTitle(Stats2Query que)
	{
		string result = ((!((que.Time.End - que.Time.Start).TotalDays > 1.0)) ? (que.Time.Start.ToShortDateString() + " " + que.Time.Start.ToShortTimeString() + " - " + que.Time.End.AddSeconds(-1.0).ToShortDateString() + " " + que.Time.End.AddSeconds(-1.0).ToShortTimeString()) : (que.Time.Start.ToShortDateString() + " - " + que.Time.End.AddSeconds(-1.0).ToShortDateString()));
		return result;
	}

	/// <summary>
	/// Styles the chart from theme resources. The grid uses one eighth of the secondary text alpha,
	/// the left axis takes the download colour and the right axis the upload colour. Zoom, pan and
	/// DPI stretching are turned off, and sizes come from ScalingFx. It runs again on each theme
	/// change and each query reset.
	/// </summary>
	private void SetBarChartGraphics()
	{
		System.Windows.Media.Color bgColor = (System.Windows.Media.Color)FindResource(ChartStyleHelper.TextBg);
		BarChart.Plot.Style(Color.FromArgb(bgColor.A, bgColor.R, bgColor.G, bgColor.B), Color.FromArgb(bgColor.A, bgColor.R, bgColor.G, bgColor.B), null, null, null, null, null, null);
		System.Windows.Media.Color text2Color = (System.Windows.Media.Color)FindResource(ChartStyleHelper.Text2ColorKey);
		BarChart.Plot.XAxis.MajorGrid(null, Color.FromArgb(text2Color.A / 8, text2Color.R, text2Color.G, text2Color.B), LineWidth, null);
		BarChart.Plot.YAxis.MajorGrid(null, Color.FromArgb(text2Color.A / 8, text2Color.R, text2Color.G, text2Color.B), LineWidth, null);
		BarChart.Plot.BottomAxis.Color(Color.FromArgb(text2Color.A, text2Color.R, text2Color.G, text2Color.B));
		BarChart.Plot.TopAxis.IsVisible = false;
		System.Windows.Media.Color dlColor = (System.Windows.Media.Color)FindResource(ChartStyleHelper.DLColorKey);
		System.Windows.Media.Color ulColor = (System.Windows.Media.Color)FindResource(ChartStyleHelper.ULColorKey);
		BarChart.Plot.RightAxis.Color(Color.FromArgb(ulColor.A, ulColor.R, ulColor.G, ulColor.B));
		BarChart.Plot.LeftAxis.Color(Color.FromArgb(dlColor.A, dlColor.R, dlColor.G, dlColor.B));
		BarChart.Plot.RightAxis.Ticks(true);
		BarChart.Plot.XAxis.TickLabelStyle(null, null, TickFontSize, null, null);
		BarChart.Plot.YAxis.TickLabelStyle(null, null, TickFontSize, null, null);
		BarChart.Plot.YAxis2.TickLabelStyle(null, null, TickFontSize, null, null);
		BarChart.Configuration.Zoom = false;
		BarChart.Configuration.Pan = false;
		BarChart.Configuration.DpiStretch = false;
		BarChart.Configuration.DoubleClickBenchmark = false;
	}

	private void SetGraphics()
	{
		SetBarChartGraphics();
	}

	/// <summary>
	/// Orders _SubViewList in place; the later sort, by the upload comparer, gives the final order.
	/// StatsListViewItems is untouched, so callers refill the table separately.
	/// </summary>
	private void RedrawSubCharts()
	{
		_SubViewList.Sort(StatsItemData.CompareByDownload);
		_SubViewList.Sort(StatsItemData.CompareByUpload);
	}

	/// <summary>
	/// Callers run this on the UI thread, either through Dispatcher.Invoke or from UI event
	/// handlers.
	/// </summary>
	private void ReFillSubViewTable()
	{
		StatsListViewItems.Clear();
		foreach (StatsItemData item in _SubViewList)
		{
			StatsListViewItems.Add(item);
		}
	}

	/// <summary>
	/// Picks the list for the selected tab by index. If several tabs report selected, the last one
	/// wins; if none does, the previous list stays. The download sort runs only when asked: on a
	/// tab switch or for a finished batch.
	/// </summary>
	private void UpdateSelectedSubViewData(bool sort = false)
	{
		if (StatsSubViewSelector.Items[0].IsSelected)
		{
			_SubViewList = AppList.Values.ToList();
		}
		if (StatsSubViewSelector.Items[1].IsSelected)
		{
			_SubViewList = IpList.Values.ToList();
		}
		if (StatsSubViewSelector.Items[2].IsSelected)
		{
			_SubViewList = PortList.Values.ToList();
		}
		if (StatsSubViewSelector.Items[3].IsSelected)
		{
			_SubViewList = UserList.Values.ToList();
		}
		if (StatsSubViewSelector.Items[4].IsSelected)
		{
			_SubViewList = CountryList.Values.ToList();
		}
		if (sort)
		{
			_SubViewList.Sort(StatsItemData.CompareByDownload);
		}
	}

	/// <summary>
	/// Groups addresses by country code into new items. The first address of a country seeds its
	/// DataIn and DataOut; later ones go through AddResultValue with the current totals. Addresses
	/// are copied out under the IpList lock, so the grouping runs without holding it.
	/// </summary>
	private void CreateCountryList()
	{
		CountryList.Clear();
		List<StatsItemData> ipItems;
		lock (IpList)
		{
			ipItems = IpList.Values.ToList();
		}
		foreach (StatsItemData value in ipItems)
		{
			string countryCode = ((value.IpLocation != null) ? value.IpLocation.CountryCode : "");
			if (CountryList.ContainsKey(countryCode))
			{
				CountryList[countryCode].AddResultValue(value.DataIn, value.DataOut, _totalIn, _totalOut);
				continue;
			}
			StatsItemData statsItemData = new StatsItemData
			{
				Type = StatsItemType.Country,
				IpLocation = value.IpLocation,
				CountryInfo = value.CountryInfo,
				DataIn = value.DataIn,
				DataOut = value.DataOut
			};
			CountryList.Add(countryCode, statsItemData);
		}
	}

	/// <summary>
	/// Acts only on the first batch after StartQuery. It switches to a new location stamp so
	/// lookups queued for old addresses are dropped, clears all per-key lists and restyles the
	/// chart. OnResult calls it on the UI thread.
	/// </summary>
	private void OnQueryReset(Stats2Results res)
	{
		if (QueryWasReset)
		{
			TimePeriods = res.TimePeriods;
			SetGraphics();
			IpTaskCounter = 0;
			DataUpdater_Location.RemoveStamp(_currentUpdaterStamp);
			DataUpdater_Location.Clear();
			// Stamp is built from the current ticks and this object's hash code.
			_currentUpdaterStamp = "Stats2-UPD-" + DateTime.Now.Ticks + GetHashCode();
			DataUpdater_Location.AddStamp(_currentUpdaterStamp);
			AppList.Clear();
			PortList.Clear();
			UserList.Clear();
			IpList.Clear();
			CountryList.Clear();
			QueryWasReset = false;
		}
	}

	/// <summary>
	/// Compares with the lowercase forms of three fixed names, so a path differing only in case
	/// does not match.
	/// </summary>
	private bool IsSinkApp(string path)
	{
		return path.Equals("Sink-Internet-AppPath".ToLower()) || path.Equals("Sink-LocalNet-AppPath".ToLower()) || path.Equals("Sink-Loopback-AppPath".ToLower());
	}

	/// <summary>
	/// Sink paths are shown as their path. Other apps use the active client's app info; the name is
	/// null for an empty id or an unknown app.
	/// </summary>
	private string GetAppName(AppId appId)
	{
		if (appId.IsAppEmpty)
		{
			return null;
		}
		if (IsSinkApp(appId.Path))
		{
			return appId.Path;
		}
		AppVM appVM = MainVM.Current.ActiveClient.GetAppInfo(appId);
		if (appVM == null)
		{
			return null;
		}
		return appVM.Name;
	}

	/// <summary>
	/// Sink apps, and apps without info or icon, get the default app icon. Empty ids get null.
	/// </summary>
	private object GetAppIcon(AppId appId)
	{
		if (appId.IsAppEmpty)
		{
			return null;
		}
		AppVM appVM = null;
		if (!IsSinkApp(appId.Path))
		{
			appVM = MainVM.Current.ActiveClient.GetAppInfo(appId);
		}
		if (appVM != null && appVM.Icon != null)
		{
			return appVM.Icon;
		}
		return Icons.AppNodeDefIcon;
	}

	/// <summary>
	/// Mouse X is cast to int, truncating toward zero, to give the clicked bar group index. Adding
	/// SelectorToChartPosition maps it to a time selector item. Example: a click at 3.4 with offset
	/// 2 selects item 5. Only day, month and year selections react. An index outside Items throws,
	/// and the exception is logged.
	/// </summary>
	private void BarChart_LeftClickedPlottable(object sender, RoutedEventArgs e)
	{
		int position = (int)BarChart.GetMouseCoordinates(0, 0).Item1;
		if (TimeSelector.SelectedItem.IsMonthDataType || TimeSelector.SelectedItem.IsYearDataType || TimeSelector.SelectedItem.IsDayDataType)
		{
			try
			{
				TimeSelector.SelectedItem = TimeSelector.Items[position + _timeSelector.SelectorToChartPosition];
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Pos:{0}; TS.Pos:{1}; ItemsCnt:{2};", position, _timeSelector.SelectorToChartPosition, (TimeSelector.Items != null) ? TimeSelector.Items.Count : 0);
			}
		}
	}

	private void PieChart_MouseMove(object sender, MouseEventArgs e)
	{
	}

	private void PieChart_LeftClickedPlottable(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Zero is printed bare; other ticks get the download unit's short name. YAxisTickFormatter1
	/// does the same with the upload unit.
	/// </summary>
	private string YAxisTickFormatter0(double position)
	{
		if (position == 0.0)
		{
			return "0";
		}
		return position + " " + unitIn.ShortName;
	}

	private string YAxisTickFormatter1(double position)
	{
		if (position == 0.0)
		{
			return "0";
		}
		return position + " " + unitOut.ShortName;
	}

	/// <summary>
	/// Redraws the table and chart from a batch. Each bar is the period value divided by the unit
	/// multiplier, rounded to two decimals. Download bars use the left axis and upload bars the
	/// right, each starting at zero. Axis labels carry totals rounded to one decimal with banker's
	/// rounding. With no periods, the chart is only cleared.
	/// </summary>
	private void UpdateUIWithNewData(Stats2Results res, bool finished)
	{
		if (finished)
		{
			RedrawSubCharts();
		}
		ReFillSubViewTable();
		unitIn = GetChartMultiplier(_maxValIn);
		unitOut = GetChartMultiplier(_maxValOut);
		if (finished)
		{
			RedrawSubCharts();
		}
		string shortDesc = "";
		string longDesc = "";
		BarChart.Plot.Clear();
		// Replaced on every batch, so the export sees the periods of the last drawn chart, or
		// none.
		ResultTimeData = new List<Stats2ResultDataTime>();
		if (res.TimePeriods.Count <= 0)
		{
			BarChart.Refresh();
			return;
		}
		double[] valuesIn = new double[res.TimePeriods.Count];
		double[] valuesOut = new double[res.TimePeriods.Count];
		string[] periodLabels = new string[res.TimePeriods.Count];
		int index = 0;
		foreach (Stats2ResultDataTime timePeriod in res.TimePeriods)
		{
			valuesIn[index] = Math.Round(timePeriod.In / unitIn.Multiplier, 2);
			valuesOut[index] = Math.Round(timePeriod.Out / unitOut.Multiplier, 2);
			FormatXAxisTimeDesc(timePeriod.Start, _curQuery, ref shortDesc, ref longDesc);
			periodLabels[index] = shortDesc;
			ResultTimeData.Add(timePeriod);
			index++;
		}
		string[] groupLabels = new string[2] { "Download", "Upload" };
		double[][] values = new double[2][] { valuesIn, valuesOut };
		BarPlot[] barPlots = BarChart.Plot.AddBarGroups(periodLabels, groupLabels, values, null);
		BarChart.Plot.YAxis2.Ticks(true);
		BarChart.Plot.YAxis2.Line(true, null, null);
		barPlots[0].BarWidth = (barPlots[1].BarWidth = 0.35);
		System.Windows.Media.Color dlColor = (System.Windows.Media.Color)FindResource(ChartStyleHelper.DLColorKey);
		System.Windows.Media.Color ulColor = (System.Windows.Media.Color)FindResource(ChartStyleHelper.ULColorKey);
		BarChart.Plot.RightAxis.Color(Color.FromArgb(ulColor.A, ulColor.R, ulColor.G, ulColor.B));
		BarChart.Plot.LeftAxis.Color(Color.FromArgb(dlColor.A, dlColor.R, dlColor.G, dlColor.B));
		barPlots[0].Font.Color = (barPlots[0].Color = Color.FromArgb(dlColor.A, dlColor.R, dlColor.G, dlColor.B));
		barPlots[1].Font.Color = (barPlots[1].Color = Color.FromArgb(ulColor.A, ulColor.R, ulColor.G, ulColor.B));
		barPlots[0].ShowValuesAboveBars = (barPlots[1].ShowValuesAboveBars = true);
		barPlots[0].Font.Size = (barPlots[1].Font.Size = BarValueFontSize);
		// Upload bars are tied to the right axis, so their scale and unit are independent of
		// download.
		barPlots[1].YAxisIndex = BarChart.Plot.RightAxis.AxisIndex;
		BarChart.Plot.YAxis.TickLabelFormat(YAxisTickFormatter0);
		BarChart.Plot.YAxis2.TickLabelFormat(YAxisTickFormatter1);
		// Sets only the lower limit to 0, for y axes 0 and 1; other limits stay automatic.
		BarChart.Plot.SetAxisLimits(null, null, 0.0, null, 0, 0);
		BarChart.Plot.SetAxisLimits(null, null, 0.0, null, 0, 1);
		string text = string.Format(LangExtension.GetString("StatsDownloadLabel"), Math.Round(res.TotalIn / unitIn.Multiplier, 1, MidpointRounding.ToEven) + " " + unitIn.ShortName);
		BarChart.Plot.YAxis.Label(text, null, TickFontSize, null, null);
		text = string.Format(LangExtension.GetString("StatsUploadLabel"), Math.Round(res.TotalOut / unitOut.Multiplier, 1, MidpointRounding.ToEven) + " " + unitOut.ShortName);
		BarChart.Plot.YAxis2.Label(text, null, TickFontSize, null, null);
		BarChart.Refresh();
	}

	/// <summary>
	/// Merges one result batch into the lists. Reset and drawing go through the dispatcher when
	/// called off the UI thread; the merging itself runs on the caller's thread. Peaks and totals
	/// are recomputed from this batch's periods, not added to earlier values.
	/// </summary>
	private void OnResult(Stats2Results res, bool finished)
	{
		if (res == null)
		{
			return;
		}
		if (Application.Current.Dispatcher.CheckAccess())
		{
			OnQueryReset(res);
		}
		else
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				OnQueryReset(res);
			});
		}
		_maxValIn = (_maxValOut = (_totalIn = (_totalOut = 0.0)));
		foreach (Stats2ResultDataTime timePeriod in res.TimePeriods)
		{
			if (timePeriod.In > _maxValIn)
			{
				_maxValIn = timePeriod.In;
			}
			if (timePeriod.Out > _maxValOut)
			{
				_maxValOut = timePeriod.Out;
			}
			_totalIn += timePeriod.In;
			_totalOut += timePeriod.Out;
		}
		foreach (Stats2ResultDataApp app in res.Apps)
		{
			StatsItemData statsItemData;
			// App rows are overwritten with the batch values, and their percentages are
			// recalculated. Example: 250 of a 1000 total gives PercIn 25. A zero total gives 0.
			if (AppList.ContainsKey(app.InternalId))
			{
				statsItemData = AppList[app.InternalId];
			}
			else
			{
				// An empty SID string gives an app id with no user part.
				AppId appId = new AppId(app.Path, string.IsNullOrEmpty(app.Sid) ? null : Sid.FromString(app.Sid));
				object appIcon = GetAppIcon(appId);
				string appName = GetAppName(appId);
				statsItemData = new StatsItemData
				{
					Type = StatsItemType.App,
					AppId = appId,
					AppName = appName,
					AppIcon = appIcon
				};
				AppList.Add(app.InternalId, statsItemData);
			}
			statsItemData.DataIn = app.In;
			statsItemData.DataOut = app.Out;
			statsItemData.PercIn = ((_totalIn > 0.0) ? Math.Round(100.0 * statsItemData.DataIn / _totalIn, 2) : 0.0);
			statsItemData.PercOut = ((_totalOut > 0.0) ? Math.Round(100.0 * statsItemData.DataOut / _totalOut, 2) : 0.0);
		}
		List<StatsItemData> newIpItems = new List<StatsItemData>();
		foreach (Stats2ResultDataAppIpPort appIpPort in res.AppIpPorts)
		{
			StatsItemData ipItem;
			System.Net.IPAddress key;
			// Addresses come from the batch lookup table by index; IPv6 entries convert directly.
			if (res.IpLookUpTable[(int)appIpPort.IpIx].IpV6 != null)
			{
				key = res.IpLookUpTable[(int)appIpPort.IpIx].IpV6.ToSystemNetAddress();
			}
			else
			{
				uint ip = res.IpLookUpTable[(int)appIpPort.IpIx].IpV4;
				// The IPv4 value's four bytes are reversed before the address is built: 0x0A0B0C0D
				// becomes 0x0D0C0B0A.
				key = new System.Net.IPAddress((ip & 0xFF) << 24 | ((ip >> 8) & 0xFF) << 16 | ((ip >> 16) & 0xFF) << 8 | ((ip >> 24) & 0xFF));
			}
			lock (IpList)
			{
				if (IpList.ContainsKey(key))
				{
					ipItem = IpList[key];
				}
				else
				{
					ipItem = new StatsItemData
					{
						Type = StatsItemType.Ip,
						Ip = key,
						Domain = (string.IsNullOrEmpty(res.IpLookUpTable[(int)appIpPort.IpIx].Domain) ? null : res.IpLookUpTable[(int)appIpPort.IpIx].Domain)
					};
					IpList.Add(key, ipItem);
					// Only addresses not yet seen in this query get a location lookup.
					newIpItems.Add(ipItem);
				}
			}
			ipItem.AddResultValue(appIpPort.In, appIpPort.Out, _totalIn, _totalOut);
		}
		for (int i = 0; i < newIpItems.Count; i++)
		{
			// Only the last new address of a finished batch gets task id 1. _updater_DataAcquired
			// returns early for ids <= 0, so the country list and its header are rebuilt once per
			// query rather than once per address. If the final batch adds no new addresses, a
			// known address is queued again with id 1.
			int taskId = ((finished && i == newIpItems.Count - 1) ? 1 : 0);
			IpTaskCounter++;
			DataUpdater_Location.AddTask(taskId, newIpItems[i].Ip, null, IpDataUpdaterTaskType.Location, _currentUpdaterStamp);
		}
		if (finished && newIpItems.Count == 0)
		{
			lock (IpList)
			{
				if (IpList.Count > 0)
				{
					DataUpdater_Location.AddTask(1, IpList.Keys.Last(), null, IpDataUpdaterTaskType.Location, _currentUpdaterStamp);
				}
			}
		}
		// Ports and users are created once per query, then receive each batch's values through
		// AddResultValue along with the totals.
		foreach (Stats2ResultDataPort port in res.Ports)
		{
			StatsItemData portItem;
			if (PortList.ContainsKey(port.Port))
			{
				portItem = PortList[port.Port];
			}
			else
			{
				// PortDict may have no entry, in which case the description and info stay null.
				PortInfo portData = PortDict.GetPortData(port.Port);
				portItem = new StatsItemData
				{
					Type = StatsItemType.Port,
					Port = port.Port,
					PortDesc = portData?.Description,
					PortInfo = portData
				};
				PortList.Add(port.Port, portItem);
			}
			portItem.AddResultValue(port.In, port.Out, _totalIn, _totalOut);
		}
		foreach (Stats2ResultDataUser user in res.Users)
		{
			StatsItemData userItem = null;
			if (UserList.ContainsKey(user.InternalId))
			{
				userItem = UserList[user.InternalId];
			}
			else
			{
				userItem = new StatsItemData
				{
					Type = StatsItemType.User,
					UserSid = user.Sid,
					UserName = "unknown"
				};
				// A failed or empty SID name lookup leaves the name "unknown"; exceptions are
				// swallowed so one bad SID does not stop the batch.
				try
				{
					if (Sid.FromString(user.Sid) != null)
					{
						SidName sidName = MainVM.Current.ActiveClient.Model.GetSidName(Sid.FromString(user.Sid));
						userItem.UserName = ((sidName != null) ? sidName.Name : "unknown");
					}
				}
				catch
				{
				}
				UserList.Add(user.InternalId, userItem);
			}
			userItem.AddResultValue(user.In, user.Out, _totalIn, _totalOut);
		}
		// Country count is from the last CreateCountryList, which only the location callback
		// rebuilds.
		UpdateSelectedSubViewData(finished);
		StatsSubViewSelector.SetNameForItem(0, string.Format(LangExtension.GetString("StatsSubViewHeaderApps"), AppList.Values.Count));
		StatsSubViewSelector.SetNameForItem(1, string.Format(LangExtension.GetString("StatsSubViewHeaderIps"), IpList.Values.Count));
		StatsSubViewSelector.SetNameForItem(2, string.Format(LangExtension.GetString("StatsSubViewHeaderPorts"), PortList.Values.Count));
		StatsSubViewSelector.SetNameForItem(3, string.Format(LangExtension.GetString("StatsSubViewHeaderUsers"), UserList.Values.Count));
		StatsSubViewSelector.SetNameForItem(4, string.Format(LangExtension.GetString("StatsSubViewHeaderCountries"), CountryList.Values.Count));
		if (Application.Current.Dispatcher.CheckAccess())
		{
			UpdateUIWithNewData(res, finished);
		}
		else
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				UpdateUIWithNewData(res, finished);
			});
		}
	}

	/// <summary>
	/// Handles queued result loads for the current query. A finished batch ends the query; a
	/// request parked by GetStats then starts at once, otherwise sorting and the grid are enabled
	/// again. Any exception unhooks the query, clears its state and shows the exception window.
	/// </summary>
	private void _resultLoader_DataAcquired(object sender, IpDataUpdaterEventArgs e)
	{
		if (e.Stamp == _curQuery.Name && e.Type == IpDataUpdaterTaskType.ResultLoad)
		{
			try
			{
				if (e.Results != null)
				{
					OnResult(e.Results.Results2, e.QueryUpdateArgs.Finished);
				}
				if (e.QueryUpdateArgs.Finished)
				{
					EndQuery();
					if (_newSelectedItem != null)
					{
						SelectedItem = _newSelectedItem;
						_newSelectedItem = null;
						// Grid and sorting stay off here because the new query starts right away.
						StartQuery(SelectedItem);
					}
					else if (Application.Current.Dispatcher.CheckAccess())
					{
						EnableColumnSorting(enable: true);
						grdMain.IsEnabled = true;
					}
					else
					{
						Application.Current.Dispatcher.Invoke(delegate
						{
							EnableColumnSorting(enable: true);
							grdMain.IsEnabled = true;
						});
					}
				}
			}
			catch (Exception ex)
			{
				DataUpdater_QueryResults.RemoveStamp(_curQuery.Name);
				Application.Current.Dispatcher.Invoke(delegate
				{
					MainVM.Current.ActiveClient.Model.StatsQueryUpdate -= OnStatsQueryUpdate;
					_processedItem = null;
					_curQuery = null;
					grdMain.IsEnabled = true;
					EnableColumnSorting(enable: true);
					new ExceptionWindow
					{
						Owner = NLClientApp.MainWindow.MainWindow.Current,
						ViewModel = 
						{
							Message = ex.ToString()
						}
					}.ShowDialog();
				});
			}
		}
	}

	/// <summary>
	/// Lets go of the finished query: its updates, its results stamp and its state.
	/// </summary>
	private void EndQuery()
	{
		MainVM.Current.ActiveClient.Model.StatsQueryUpdate -= OnStatsQueryUpdate;
		DataUpdater_QueryResults.RemoveStamp(_curQuery.Name);
		_processedItem = null;
		_curQuery = null;
	}

	/// <summary>
	/// Receives query progress from the active client. For the current query it queues a ResultLoad
	/// task stamped with the query name, which _resultLoader_DataAcquired picks up. Updates for
	/// other queries are ignored.
	/// </summary>
	private void OnStatsQueryUpdate(object sender, StatsQueryUpdateEventArgs e)
	{
		try
		{
			if (_curQuery != null && _curQuery.Name == e.QueryName)
			{
				// A query that finishes with Reset gets its stamp removed, its state cleared and
				// the grid re-enabled. Nothing is queued for loading.
				if (e.Finished && e.FinishReason == StatsQueryFinishReason.Reset)
				{
					EndQuery();
					grdMain.IsEnabled = true;
				}
				else
				{
					DataUpdater_QueryResults.AddTask(0, null, e, IpDataUpdaterTaskType.ResultLoad, _curQuery.Name);
				}
			}
		}
		catch (Exception ex)
		{
			MainVM.Current.ActiveClient.Model.StatsQueryUpdate -= OnStatsQueryUpdate;
			_processedItem = null;
			_curQuery = null;
			EnableColumnSorting(enable: true);
			new ExceptionWindow
			{
				Owner = NLClientApp.MainWindow.MainWindow.Current,
				ViewModel = 
				{
					Message = ex.ToString()
				}
			}.ShowDialog();
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	public void OnPropertyChanged(string propertyName)
	{
		if (this.PropertyChanged != null)
		{
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Chooses the bucket size from the span: under 50 days it goes by hours and days, under 400
	/// days it uses Step7, and otherwise Step8. Examples: 4 hours gives Step3 (30-minute buckets),
	/// 90 minutes gives Step1, exactly 24 hours gives Step4 because TotalDays is not above 1, and
	/// 10 days gives Step5.
	/// </summary>
	private StatsTimeStep GetStatsTimeStep(DateTime start, DateTime end)
	{
		TimeSpan timeSpan = end - start;
		if (timeSpan.TotalDays < 50.0)
		{
			if (timeSpan.TotalDays > 1.0)
			{
				return StatsTimeStep.Step5;
			}
			if (timeSpan.TotalHours > 5.0)
			{
				return StatsTimeStep.Step4;
			}
			if (timeSpan.TotalHours > 3.0)
			{
				return StatsTimeStep.Step3;
			}
			if (timeSpan.TotalHours > 2.0)
			{
				return StatsTimeStep.Step2;
			}
			if (timeSpan.TotalHours > 1.0)
			{
				return StatsTimeStep.Step1;
			}
			return StatsTimeStep.Step0;
		}
		if (timeSpan.TotalDays < 400.0)
		{
			return StatsTimeStep.Step7;
		}
		return StatsTimeStep.Step8;
	}

	/// <summary>
	/// Builds and sends the query for an item. It subscribes to updates, refreshes the time
	/// selector's range, replaces any previous results stamp and sets QueryWasReset so the first
	/// batch clears old lists. The grid and sorting are turned off until the query ends. On any
	/// exception an error is shown and _processedItem is cleared, so GetStats can start again.
	/// </summary>
	private void StartQuery(StatsItemData itdt)
	{
		_processedItem = itdt;
		try
		{
			MainVM.Current.ActiveClient.Model.StatsQueryUpdate += OnStatsQueryUpdate;
			_timeSelector.UpdateDateTime();
			if (_curQuery != null)
			{
				DataUpdater_QueryResults.RemoveStamp(_curQuery.Name);
			}
			Stats2Query stats2Query = (_curQuery = new Stats2Query());
			stats2Query.FirstDayOfMonth = GeneralSettings.Default.FirstDayOfMonth;
			_curTimePeriod = (stats2Query.Time = _timeSelector.GetStatsQueryTime());
			_curTimeStep = (stats2Query.Time.Step = GetStatsTimeStep(stats2Query.Time.Start, stats2Query.Time.End));
			// The name is both the results stamp and the key matched in OnStatsQueryUpdate.
			stats2Query.Name = "Stats2-" + DateTime.Now.ToLongTimeString() + "-" + GetHashCode();
			stats2Query.ResponseTime = 600;
			stats2Query.ResultTypes.Add(StatsQueryResultType.AppDataList);
			stats2Query.ResultTypes.Add(StatsQueryResultType.UserDataList);
			stats2Query.ResultTypes.Add(StatsQueryResultType.AppIpPortDataList);
			stats2Query.ResultTypes.Add(StatsQueryResultType.PortDataList);
			stats2Query.ResultTypes.Add(StatsQueryResultType.TimePeriodDataList);
			QueryWasReset = true;
			DataUpdater_QueryResults.AddStamp(_curQuery.Name);
			TBTimePeriod = FormatTitle(_curQuery);
			// The filter comes from _selectedItem. GetStats and the parked path both pass that
			// same item as itdt.
			stats2Query.Filter = GetFilterFromItemData(_selectedItem);
			if (NetSelector.Items.Count == 3)
			{
				// NetSelector items 0, 1 and 2 set bits 1, 2 and 4. A single bit adds the function
				// for that bit's traffic kind. Two bits add the function of the remaining bit with
				// IsMatch false. Zero or all three bits add nothing. Example: items 0 and 2 give
				// 5, which adds FFIsLocalNetworkTraffic with IsMatch false.
				int netMask = ((NetSelector.Items[0].IsSelected ? 1 : 0) | (NetSelector.Items[1].IsSelected ? 2 : 0) | (NetSelector.Items[2].IsSelected ? 4 : 0));
				FilterFunction netFunction = null;
				switch (netMask)
				{
				case 0:
				case 7:
					break;
				case 1:
					netFunction = new FFIsInternetTraffic();
					break;
				case 2:
					netFunction = new FFIsLocalNetworkTraffic();
					break;
				case 3:
					netFunction = new FFIsLoopbackTraffic
					{
						IsMatch = false
					};
					break;
				case 4:
					netFunction = new FFIsLoopbackTraffic();
					break;
				case 5:
					netFunction = new FFIsLocalNetworkTraffic
					{
						IsMatch = false
					};
					break;
				case 6:
					netFunction = new FFIsInternetTraffic
					{
						IsMatch = false
					};
					break;
				}
				if (netFunction != null)
				{
					if (stats2Query.Filter == null)
					{
						stats2Query.Filter = new Filter("Stats2-Query Filter");
					}
					stats2Query.Filter.Functions.Add(netFunction);
				}
			}
			if (Application.Current.Dispatcher.CheckAccess())
			{
				EnableColumnSorting(enable: false);
				StatsListViewItems.Clear();
				grdMain.IsEnabled = false;
			}
			else
			{
				Application.Current.Dispatcher.Invoke(delegate
				{
					EnableColumnSorting(enable: false);
					StatsListViewItems.Clear();
					grdMain.IsEnabled = false;
				});
			}
			// Sent last, after subscribing and stamping, so updates find the handler and the stamp
			// already in place.
			MainVM.Current.ActiveClient.Model.StatsQuery(stats2Query);
		}
		catch (Exception e)
		{
			UIHelper.ShowError(NLClientApp.MainWindow.MainWindow.Current, "Error processing stats query", e);
			_processedItem = null;
		}
	}

	/// <summary>
	/// Starts a query when none is running. Otherwise it parks the current item and asks the client
	/// to stop the running query; the parked item starts when that query's finished batch is
	/// loaded.
	/// </summary>
	private void GetStats()
	{
		if (_selectedItem == null)
		{
			return;
		}
		lock (_lock)
		{
			if (_processedItem == null && _selectedItem != null)
			{
				StartQuery(_selectedItem);
			}
			else
			{
				_newSelectedItem = _selectedItem;
				if (_curQuery != null)
				{
					MainVM.Current.ActiveClient.Model.StatsStopQuery(_curQuery.Name);
				}
			}
		}
	}

	/// <summary>
	/// A tab switch only reorders data already loaded; no new query is sent.
	/// </summary>
	private void OnSubViewSelectionChanged(object sender, EventArgs e)
	{
		if (StatsSubViewSelector.SelectedItem != null && SelectedSubView != (StatsSubViewType)StatsSubViewSelector.SelectedItem.Value)
		{
			SelectedSubView = (StatsSubViewType)StatsSubViewSelector.SelectedItem.Value;
			IsIpsSelected = SelectedSubView == StatsSubViewType.Ips;
			grdMain.IsEnabled = false;
			UpdateSelectedSubViewData(sort: true);
			ReFillSubViewTable();
			RedrawSubCharts();
			grdMain.IsEnabled = true;
		}
	}

	private void PathButton_Refresh_Click(object sender, RoutedEventArgs e)
	{
		GetStats();
	}

	private void PathButton_Export_Click(object sender, RoutedEventArgs e)
	{
		ExportSelectorVM viewModel = new ExportSelectorVM();
		if (new ExportSelector(viewModel)
		{
			Owner = Window.GetWindow(this),
			WindowStartupLocation = WindowStartupLocation.CenterOwner
		}.ShowDialog() == true && viewModel.AnyDataSelected)
		{
			string timeRange;
			// Sub-day steps use the sortable pattern with colons turned into dashes, since Windows
			// file names cannot hold colons. Day steps use en-US short dates with slashes turned
			// into dashes, month steps use the en-US year-month pattern, and year steps join the
			// start and end years.
			if (_curTimeStep < StatsTimeStep.Step5)
			{
				timeRange = _curTimePeriod.Start.ToString("s", CultureInfo.GetCultureInfo("en-US")).Replace(":", "-") + "-" + _curTimePeriod.End.ToString("s", CultureInfo.GetCultureInfo("en-US")).Replace(":", "-");
			}
			else if (_curTimeStep < StatsTimeStep.Step7)
			{
				timeRange = _curTimePeriod.Start.ToString("d", CultureInfo.GetCultureInfo("en-US")).Replace("/", "-") + "-" + _curTimePeriod.End.ToString("d", CultureInfo.GetCultureInfo("en-US")).Replace("/", "-");
			}
			else if (_curTimeStep < StatsTimeStep.Step8)
			{
				timeRange = _curTimePeriod.Start.ToString("y", CultureInfo.GetCultureInfo("en-US")).Replace(":", "-") + "-" + _curTimePeriod.End.ToString("y", CultureInfo.GetCultureInfo("en-US")).Replace(":", "-");
			}
			else
			{
				int year = _curTimePeriod.Start.Year;
				timeRange = year.ToString() + "-" + _curTimePeriod.End.Year;
			}
			// Each export writes its own file. The first one that fails shows its message and
			// returns, skipping the rest and the success message.
			if (viewModel.ExpTimeStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Time-" + timeRange + ".csv");
					streamWriter.WriteLine(((_curTimeStep < StatsTimeStep.Step5) ? (LangExtension.GetString("StatsTSStartTime") + ", " + LangExtension.GetString("StatsTSEndTime")) : LangExtension.GetString("CnnLogHdrTime")) + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (Stats2ResultDataTime resultTimeDatum in ResultTimeData)
					{
						// Row time text follows the step: start and end times below Step5, the
						// date below Step7, year and month below Step8, and otherwise the year.
						string line = ((_curTimeStep < StatsTimeStep.Step5) ? (resultTimeDatum.Start.ToLongTimeString() + ", " + resultTimeDatum.End.ToLongTimeString()) : ((_curTimeStep < StatsTimeStep.Step7) ? resultTimeDatum.Start.ToString("d") : ((_curTimeStep < StatsTimeStep.Step8) ? resultTimeDatum.Start.ToString("y") : resultTimeDatum.Start.Year.ToString())));
						line = line + ", " + resultTimeDatum.In;
						line = line + ", " + resultTimeDatum.Out;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			if (viewModel.ExpAppStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Apps-" + timeRange + ".csv");
					streamWriter.WriteLine(GetPrimaryColummHeaderName(StatsSubViewType.Apps) + ", " + GetSecondaryColummHeaderName(StatsSubViewType.Apps) + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (KeyValuePair<ushort, StatsItemData> app in AppList)
					{
						string line = app.Value.Name;
						// Only the path is quoted; the other fields are written as they are.
						line = line + ", \"" + app.Value.AppId.Path + "\"";
						line = line + ", " + app.Value.DataIn;
						line = line + ", " + app.Value.DataOut;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			if (viewModel.ExpIpStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Ips-" + timeRange + ".csv");
					streamWriter.WriteLine(LangExtension.GetString("CnnHistHdrIPAddr") + ", " + LangExtension.GetString("StatsExportDomain") + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (KeyValuePair<System.Net.IPAddress, StatsItemData> ip in IpList)
					{
						string line = ip.Value.Ip.ToString();
						line = line + ", " + ip.Value.Domain;
						line = line + ", " + ip.Value.DataIn;
						line = line + ", " + ip.Value.DataOut;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			if (viewModel.ExpPortStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Ports-" + timeRange + ".csv");
					streamWriter.WriteLine(GetPrimaryColummHeaderName(StatsSubViewType.Ports) + ", " + GetSecondaryColummHeaderName(StatsSubViewType.Ports) + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (KeyValuePair<ushort, StatsItemData> port in PortList)
					{
						string line = port.Value.Port.ToString();
						line = line + ", " + ((port.Value.PortInfo == null) ? "" : port.Value.PortInfo.Name);
						line = line + ", " + port.Value.DataIn;
						line = line + ", " + port.Value.DataOut;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			if (viewModel.ExpUserStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Users-" + timeRange + ".csv");
					streamWriter.WriteLine(GetPrimaryColummHeaderName(StatsSubViewType.Users) + ", " + GetSecondaryColummHeaderName(StatsSubViewType.Users) + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (KeyValuePair<ushort, StatsItemData> user in UserList)
					{
						string line = user.Value.UserName;
						line = line + ", " + user.Value.Info2;
						line = line + ", " + user.Value.DataIn;
						line = line + ", " + user.Value.DataOut;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			if (viewModel.ExpCountryStats)
			{
				try
				{
					using StreamWriter streamWriter = new StreamWriter(viewModel.SavePath.TrimEnd('\\') + "\\Stats-Countries-" + timeRange + ".csv");
					streamWriter.WriteLine(GetPrimaryColummHeaderName(StatsSubViewType.Countries) + ", " + GetSecondaryColummHeaderName(StatsSubViewType.Countries) + ", " + LangExtension.GetString("StatsStreamTypeLongDown") + ", " + LangExtension.GetString("StatsStreamTypeLongUp"));
					foreach (KeyValuePair<string, StatsItemData> country in CountryList)
					{
						string line = ((country.Value.CountryInfo == null) ? "Unknown, Unknown" : (country.Value.CountryInfo.CommonName + ", " + country.Value.CountryInfo.Region));
						line = line + ", " + country.Value.DataIn;
						line = line + ", " + country.Value.DataOut;
						streamWriter.WriteLine(line);
					}
				}
				catch (Exception ex)
				{
					UIHelper.ShowError(this, ex.Message);
					return;
				}
			}
			UIHelper.ShowInfo(this, string.Format(LangExtension.GetString("StatsExportSuccessMessage"), viewModel.SavePath));
		}
	}

	/// <summary>
	/// Disabling moves the view's sort descriptions into _savedSortDescriptions and clears the
	/// view, so it stays unsorted while a query runs. Enabling puts the saved ones back and empties
	/// the store.
	/// </summary>
	private void EnableColumnSorting(bool enable)
	{
		ICollectionView defaultView = CollectionViewSource.GetDefaultView(lvItemList.ItemsSource);
		if (enable)
		{
			defaultView.SortDescriptions.Clear();
			foreach (SortDescription savedSortDescription in _savedSortDescriptions)
			{
				defaultView.SortDescriptions.Add(savedSortDescription);
			}
			_savedSortDescriptions.Clear();
			return;
		}
		foreach (SortDescription sortDescription in defaultView.SortDescriptions)
		{
			_savedSortDescriptions.Add(sortDescription);
		}
		defaultView.SortDescriptions.Clear();
	}

	/// <summary>
	/// Clicking the same column flips direction. A new column starts descending, is widened by 20
	/// for the arrow template, and the previous column is narrowed by 20 with its arrow removed.
	/// Headers with empty text are ignored.
	/// </summary>
	private void LvIpListColumnHeader_Click(object sender, RoutedEventArgs e)
	{
		GridViewColumnHeader gridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;
		if (gridViewColumnHeader != null && gridViewColumnHeader.Column != null && (string)gridViewColumnHeader.Column.Header != "")
		{
			if (_sortColumn == gridViewColumnHeader)
			{
				_sortDirection = ((_sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending);
			}
			else
			{
				if (_sortColumn != null)
				{
					_sortColumn.Column.HeaderTemplate = null;
					_sortColumn.Column.Width = _sortColumn.ActualWidth - 20.0;
				}
				_sortColumn = gridViewColumnHeader;
				_sortDirection = ListSortDirection.Descending;
				gridViewColumnHeader.Column.Width = gridViewColumnHeader.ActualWidth + 20.0;
			}
			if (_sortDirection == ListSortDirection.Ascending)
			{
				gridViewColumnHeader.Column.HeaderTemplate = base.Resources["ArrowUp"] as DataTemplate;
			}
			else
			{
				gridViewColumnHeader.Column.HeaderTemplate = base.Resources["ArrowDown"] as DataTemplate;
			}
			string text = string.Empty;
			// Sort property comes from the column binding or, failing that, from matching the
			// header text to a known column.
			if (_sortColumn.Column.DisplayMemberBinding is Binding binding)
			{
				text = binding.Path.Path;
			}
			else if ((string)_sortColumn.Column.Header == PrimaryColummHeaderName)
			{
				text = "Name";
			}
			else if ((string)_sortColumn.Column.Header == SecondaryColummHeaderName)
			{
				text = "Info2";
			}
			else if ((string)_sortColumn.Column.Header == LangExtension.GetString("CnnHistHdrDataIn"))
			{
				text = "DataIn";
			}
			else
			{
				// An unrecognised header keeps its arrow but changes no sort.
				if ((string)_sortColumn.Column.Header != LangExtension.GetString("CnnHistHdrDataOut"))
				{
					return;
				}
				text = "DataOut";
			}
			ICollectionView defaultView = CollectionViewSource.GetDefaultView(lvItemList.ItemsSource);
			defaultView.SortDescriptions.Clear();
			defaultView.SortDescriptions.Add(new SortDescription(text, _sortDirection));
		}
	}

	private void LvItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		OnPropertyChanged("IsSubItemSelected");
	}

	/// <summary>
	/// Switches to inspecting an item. Null is ignored, and a user row with an invalid SID shows an
	/// error instead.
	/// </summary>
	private void InspectSid(StatsItemData sid)
	{
		if (sid == null)
		{
			return;
		}
		if (sid.Type == StatsItemType.User && Sid.FromString(sid.UserSid) == null)
		{
			UIHelper.ShowError(NLClientApp.MainWindow.MainWindow.Current, "The User ID is invalid. It cant be Inspected.");
			return;
		}
		if (InspectNodeItem == null)
		{
			_savedNodeItem = _selectedItem;
		}
		// Writes the field rather than SelectedItem, so SelectedItemName is not raised here.
		InspectNodeItem = (_selectedItem = sid);
		GetStats();
	}

	private void BtnInvestigate_Click(object sender, RoutedEventArgs e)
	{
		StatsItemData sid = (StatsItemData)lvItemList.SelectedItem;
		InspectSid(sid);
	}

	private void BtnBackToNodeStats_Click(object sender, RoutedEventArgs e)
	{
		InspectNodeItem = null;
		SelectedItem = _savedNodeItem;
		GetStats();
	}

	/// <summary>
	/// An All item has no filter, so this inspects the whole host.
	/// </summary>
	private void TBTopNodeBtn_Click(object sender, RoutedEventArgs e)
	{
		InspectSid(new StatsItemData
		{
			Type = StatsItemType.All,
			NodeName = TopNodeName
		});
	}

	private void TBAppNodeBtn_Click(object sender, RoutedEventArgs e)
	{
		InspectSid(_appNodeItem);
	}

	/// <summary>
	/// Reuses an open connection-info window or creates one, adds the row's address and domain to
	/// it, and brings it to the front. Any failure is shown as an error.
	/// </summary>
	private void BtnWhois_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			if (sender is FrameworkElement && lvItemList.SelectedItem is StatsItemData statsItemData)
			{
				LayoutWindow layoutWindow = LayoutWindow.All.FirstOrDefault((LayoutWindow x) => x.Module?.Instance is CnnInfoControl) ?? NLClientApp.MainWindow.MainWindow.Current.CreateWindow("CnnInfo");
				if (layoutWindow.Module.Instance is CnnInfoControl cnnInfoControl)
				{
					cnnInfoControl.ViewModel.Add(statsItemData.Ip.ToString(), statsItemData.Domain);
				}
				layoutWindow.Show();
				layoutWindow.WindowState = WindowState.Normal;
				layoutWindow.Activate();
			}
		}
		catch (Exception ex)
		{
			UIHelper.ShowError(NLClientApp.MainWindow.MainWindow.Current, ex);
		}
	}

	/// <summary>
	/// Auto sources fix the mode. Default and Custom take it from whether ByteUnits is one of the
	/// four bit units. Any other source leaves IsBits unchanged.
	/// </summary>
	private void SetUnits()
	{
		if (GeneralSettings.Default.ByteUnitsSource == ByteUnitsSource.AutoBits)
		{
			IsBits = true;
		}
		else if (GeneralSettings.Default.ByteUnitsSource == ByteUnitsSource.AutoBytes)
		{
			IsBits = false;
		}
		else if (GeneralSettings.Default.ByteUnitsSource == ByteUnitsSource.Default || GeneralSettings.Default.ByteUnitsSource == ByteUnitsSource.Custom)
		{
			IsBits = GeneralSettings.Default.ByteUnits == ByteUnits.Bit || GeneralSettings.Default.ByteUnits == ByteUnits.Kbit || GeneralSettings.Default.ByteUnits == ByteUnits.Mbit || GeneralSettings.Default.ByteUnits == ByteUnits.Gbit;
		}
	}

	/// <summary>
	/// Only the flag changes here; the chart units follow at the next UpdateUIWithNewData.
	/// </summary>
	private void GeneralSettings_ByteUnitsChanged(object sender, EventArgs e)
	{
		SetUnits();
	}
}
