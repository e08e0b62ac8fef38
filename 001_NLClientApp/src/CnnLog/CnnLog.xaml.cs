/*
 * Shows connection events from the active client's service, either live while the Now time item is
 * selected or for a chosen past time range. Requests go out through GetCnnLog with a filter
 * carrying CnnLogName, and OnCnnEventLogUpdate receives the reply batches, moves them to the UI
 * thread and drops batches sent under any other name. Every accepted event is kept in EventsAll,
 * and the ones that pass FilterEvent are also added to Events, so a change to the action, type,
 * data or search filters rebuilds Events from EventsAll. Changing the time selection unsubscribes,
 * picks a new name, clears both lists and registers again. The start/stop and manual load buttons
 * switch between live and paused states, and row commands open the rule, filter or app views, copy
 * rows, run a whois lookup or export the shown events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Locktime.Wpf.Controls;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLClientApp.MainWindow;
using NLClientApp.Modules;
using NLClientApp.Modules.CnnInfo;
using NLClientApp.Stats.TimeSelector;
using Whois.NET;


namespace NLClientApp.CnnLog
{
    public partial class CnnLog : UserControl, IModule, System.ComponentModel.INotifyPropertyChanged
    {

        // General
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;   // this belongs to INotifyPropertyChanged

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backing flag for the live (Now) mode: true while the subscription should be running,
        /// false while it is paused.
        /// </summary>
        bool isNowUpdateRunning = false;
        /// <summary>
        /// The setter raises no change notification; it only repaints the start/stop button from
        /// the new state.
        /// </summary>
        public bool IsNowUpdateRunning
        {
            get { return isNowUpdateRunning; }
            set
            {
                isNowUpdateRunning = value;

                UpdateButtoStyles();
            }
        }

        bool isStatsManualUpdate = false;
        /// <summary>
        /// In the historical mode, true means results are loaded only when the manual load button
        /// is clicked, and false means they are requested as soon as the mode or range changes.
        /// </summary>
        public bool IsStatsManualUpdate
        {
            get
            {
                return isStatsManualUpdate;
            }
            set
            {
                // An unchanged value returns early, so no request and no notifications go out.
                if (value == isStatsManualUpdate)
                    return;

                isStatsManualUpdate = value;

                UpdateButtoStyles();

                // Switching manual loading off in the historical mode sends a GetLogs request
                // right away through Register(true); in Now mode nothing is requested here.
                if (isStatsManualUpdate == false)
                {
                    if (isNowSelected == false)
                    {
                        Register(true);
                    }
                }

                // The two message properties and the load button's visibility all depend on this
                // flag, so each of them is raised.
                OnPropertyChanged("IsStatsManualUpdate");
                OnPropertyChanged("IsManualUpdateBtnDisplayed");
                OnPropertyChanged("IsUpdateMessageVisible");
            }
        }

        /// <summary>
        /// True once any batch has been accepted since the last time selection change; it decides
        /// between the "press load" hint and the "no data" text.
        /// </summary>
        bool isDataUpdateReceived = false;
        public bool IsDataUpdateReceived
        {
            get { return isDataUpdateReceived; }
            set
            {
                if (value == isDataUpdateReceived)
                    return;

                isDataUpdateReceived = value;


                // IsNoDataMessageVisible is raised too, because it reads this flag directly.
                OnPropertyChanged("IsStatsManualUpdate");
                OnPropertyChanged("IsManualUpdateBtnDisplayed");
                OnPropertyChanged("IsUpdateMessageVisible");
                OnPropertyChanged("IsNoDataMessageVisible");
            }
        }

        // events
        // we have two combined and therefore also one combined List.
        public ObservableCollection<CnnLogEventVM> Events { get; set; }
        /// <summary>
        /// Holds every accepted event, filtered or not, so that filters can be changed later
        /// without asking the service again.
        /// </summary>
        private ObservableCollection<CnnLogEventVM> EventsAll { get; set; }

        //GetName
        private string GetNewName()
        {
            // Joins the current millisecond and the tick count into one string, so a new call
            // normally yields a name that differs from the previous one.
            return DateTime.Now.Millisecond.ToString() + DateTime.Now.Ticks.ToString();
        }

        /// <summary>
        /// Sent with every request; replies carrying a different non-empty name are ignored, which
        /// drops late replies to an earlier selection.
        /// </summary>
        private string CnnLogName = "DefaultCnnLogName";

        /// <summary>
        /// Time of the last event of the newest accepted batch; it is sent back with each
        /// subscribe, unsubscribe and poll request.
        /// </summary>
        private DateTime LastBatchTime = DateTime.Now;

        // combo box sources
        public ObservableCollection<CnnLogActionFilterVM> ActionFilters { get; set; }
        public ObservableCollection<CnnLogTypeFilterVM> TypeFilters { get; set; }

        // data in/out
        public ObservableCollection<CnnLogDataValueFilterVM> DataValueFilters { get; set; }
        public ObservableCollection<CnnLogDataUnitsFilterVM> DataUnitsFilters { get; set; }

        // current filters
        private ActionFilter FltAction;
        /// <summary>
        /// Current type filter, compared with an event's type by integer value in FilterEvent.
        /// </summary>
        private TypeFilter FltType;

        /// <summary>
        /// Words from the search box; an event must match every one of them to be shown.
        /// </summary>
        List<string> TextFilters = new List<string>();

        /// <summary>
        /// Remembers whether Events was empty, so the message properties are raised only when that
        /// state flips.
        /// </summary>
        private bool isEventsEmpty = true;

        // lists of controls for dataIn and dataOut panels
        List<ComboBox> cmbUniList;
        List<ComboBox> cmbValList;
        List<ComboBox> cmbConList;

        /// <summary>
        /// Its lock is taken when the lists are cleared on a time selection change and in
        /// StopThreads.
        /// </summary>
        public LinkedList<CnnLogEventVM> PreDnsEventList;

        /// <summary>
        /// Interval and tick handler are set in OnStarted.
        /// </summary>
        DispatcherTimer dTimer = new DispatcherTimer();

        private TimeSelectorVM _timeSelector;

        // constructor
        public CnnLog()
        {
            // The collections are created before InitializeComponent, so they already exist when
            // the XAML and DataContext first read them.
            Events = new ObservableCollection<CnnLogEventVM>();
            EventsAll = new ObservableCollection<CnnLogEventVM>();
            ActionFilters = new ObservableCollection<CnnLogActionFilterVM>();
            DataValueFilters = new ObservableCollection<CnnLogDataValueFilterVM>();
            DataUnitsFilters = new ObservableCollection<CnnLogDataUnitsFilterVM>();
            TypeFilters = new ObservableCollection<CnnLogTypeFilterVM>();
            PreDnsEventList = new LinkedList<CnnLogEventVM>();

            Events.CollectionChanged += Events_CollectionChanged;


            // The combo box lists below can only be built after InitializeComponent has created
            // the named controls.
            InitializeComponent();

            cmbUniList = new List<ComboBox>() { cmbDataInUnitsFilter, cmbDataOutUnitsFilter };
            cmbValList = new List<ComboBox>() { cmbDataInValuesFilter, cmbDataOutValuesFilter };
            cmbConList = new List<ComboBox>() { cmbDataInCondFilter, cmbDataOutCondFilter };

            // The control is its own binding source for Events, the filter lists, TimeSelector and
            // the visibility properties.
            this.DataContext = this;

        }

        // private propeties
        private Dictionary<string, Tuple<string, DateTime>> HostnameLookUp = new Dictionary<string, Tuple<string, DateTime>>();

        /// <summary>
        /// Threads that StopThreads aborts and removes one by one.
        /// </summary>
        private List<Thread> ReverseDNSThreads = new List<Thread>();

        /// <summary>
        /// Fires on each add, remove or clear, but only raises the message properties when the list
        /// goes from empty to non-empty or back.
        /// </summary>
        private void Events_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if ((Events.Count == 0) != isEventsEmpty)
            {
                isEventsEmpty = Events.Count == 0;

                OnPropertyChanged("IsUpdateMessageVisible");
                OnPropertyChanged("IsNoDataMessageVisible");
            }
        }

        /// <summary>
        /// Created lazily on first access and subscribed at that moment, so the selection handler
        /// is attached exactly once.
        /// </summary>
        public TimeSelectorVM TimeSelector
        {
            get
            {
                if (_timeSelector == null)
                {
                    _timeSelector = new TimeSelectorVM(TimeSelectorItemType.ValueMin10, TimeSelectorItemType.Now);
                    _timeSelector.TimeSelectionChanged += OnTimeSelectionChanged;
                }

                return _timeSelector;
            }
        }

        /// <summary>
        /// Cap on EventsAll; when it is exceeded, OnCnnEventLogUpdate drops the oldest half.
        /// </summary>
        public const int MaxDisplayedEvents = 10000;

        /// <summary>
        /// In Now mode the button shows Stop (red) while running and Start (green) while paused; in
        /// the historical mode it shows Start while manual loading is on and Stop while loading is
        /// automatic.
        /// </summary>
        private void UpdateButtoStyles()
        {
            if (isNowSelected)
            {
                if (isNowUpdateRunning)
                {
                    BtnStartStop.Content = LangExtension.GetString("CnnLogBtnStop");
                    BtnStartStop.Background = (System.Windows.Media.Brush)Application.Current.Resources["Accent_Brush_FgRed"];
                }
                else
                {
                    BtnStartStop.Content = LangExtension.GetString("CnnLogBtnStart");
                    BtnStartStop.Background = (System.Windows.Media.Brush)Application.Current.Resources["Accent_Brush_FgGreen"];
                }
            }
            else
            {
                if (isStatsManualUpdate)
                {
                    BtnStartStop.Content  = LangExtension.GetString("CnnLogBtnStart");
                    BtnStartStop.Background = (System.Windows.Media.Brush)Application.Current.Resources["Accent_Brush_FgGreen"];
                }
                else
                {
                    BtnStartStop.Content  = LangExtension.GetString("CnnLogBtnStop");
                    BtnStartStop.Background = (System.Windows.Media.Brush)Application.Current.Resources["Accent_Brush_FgRed"];
                }
            }
        }

        /// <summary>
        /// True only in the historical mode with manual loading on, before any batch has arrived
        /// and while nothing is listed, i.e. while the user still has to press load.
        /// </summary>
        public bool IsUpdateMessageVisible
        {
            get
            {
                // is message visible
                if (Events.Count == 0 && IsStatsManualUpdate == true && isNowSelected == false && isDataUpdateReceived == false)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True in the historical mode once a reply has arrived but nothing is listed, either
        /// because the range is empty or because every event was filtered out.
        /// </summary>
        public bool IsNoDataMessageVisible
        {
            get
            {
                // is message visible
                if (Events.Count == 0 && isNowSelected == false && isDataUpdateReceived == true )
                    return true;

                return false;
            }
        }


        bool isNowSelected = false;
        /// <summary>
        /// The setter notifies only on a real change, and it also refreshes the button text and
        /// colour.
        /// </summary>
        public bool IsNowSelected
        {
            get { return isNowSelected; }
            set
            {
                if( isNowSelected != value)
                {
                    isNowSelected = value;

                    UpdateButtoStyles();

                    OnPropertyChanged("IsNowSelected");
                    OnPropertyChanged("IsManualUpdateBtnDisplayed");// bc of Load button
                    OnPropertyChanged("IsUpdateMessageVisible"); // bc of text "No data"
                }
            }
        }

        /// <summary>
        /// The manual load button is hidden in Now mode and otherwise follows IsStatsManualUpdate.
        /// </summary>
        public bool IsManualUpdateBtnDisplayed
        {
            get
            {
                if (isNowSelected)
                    return false;

                return IsStatsManualUpdate;
            }
        }
        
        #region Subscribe

        /// <summary>
        /// With false it sends an Unsubscribe for the current name; with true it subscribes in Now
        /// mode, or in the historical mode builds the time range and requests logs unless manual
        /// loading is on.
        /// </summary>
        void Register(bool register)
        {
            // "Subscribe" to events
            if (register == false)
            {
                if (MainVM.Current.ActiveClient != null)
                {
                    MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime, Action = CnnLogAction.Unsubscribe });
                }
            }
            else
            {
                if (IsNowSelected)
                {
                    if (MainVM.Current.ActiveClient != null)
                    {
                        MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime, Action = CnnLogAction.Subscribe });
                    }
                }
                else //isNowSelected == false
                {
                    // For a custom range the selector's start and end come from the two date
                    // pickers, which are seeded only once.
                    if(this.TimeSelector.SelectedItem.ItemType == TimeSelectorItemType.Custom)
                    {
                        // we have to intitalize times, first time ony. MainCustom Picer dates

                        if (!_customInitialized)
                        {
                            // On the first custom selection both pickers and both selector times
                            // are set to the current time, giving a zero-length range.
                            _customInitialized = true;
                            this.TimeSelector.EndTime = this.TimeSelector.StartTime = DateTimeStart.Value = DateTimeEnd.Value = DateTime.Now;
                        }
                        else
                        {
                            this.TimeSelector.EndTime = DateTimeEnd.Value;
                            this.TimeSelector.StartTime = DateTimeStart.Value;
                        }
                    }


                    if (MainVM.Current.ActiveClient != null)
                    {
                        // In manual mode no request is sent here; BtnManual_Click sends the same
                        // request later.
                        if (IsStatsManualUpdate == false)
                            MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Action = CnnLogAction.GetLogs, Time = this.TimeSelector.StartTime.Value, TimeInvervals = GetStatsTimeIntervals() });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Uses the selector's query intervals when it has any; otherwise it falls back to one
        /// interval from StartTime to EndTime, so the request always carries at least one interval.
        /// </summary>
        private List<StatsTimeInterval> GetStatsTimeIntervals()
        {
            StatsQueryTime queryTime = TimeSelector.GetStatsQueryTime();
            if(queryTime.TimeInvervals == null || queryTime.TimeInvervals.Count == 0)
            {
                return new List<StatsTimeInterval>() { new StatsTimeInterval() { Start = this.TimeSelector.StartTime.Value, End = this.TimeSelector.EndTime.Value } };
            }
            return queryTime.TimeInvervals;
        }

        #region Time Selector

        /// <summary>
        /// Resets the view for a new time choice: it ends the old subscription, picks a new name,
        /// clears the lists and registers again under the new mode.
        /// </summary>
        private void OnTimeSelectionChanged()
        {
            TimeSelectorItem timeSelectorItem = this.TimeSelector.SelectedItem;

            // force a last update
            if (MainVM.Current.ActiveClient != null)
            {
                // The unsubscribe still carries the old name and the last batch time, before the
                // name is replaced below.
                MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime, Action = CnnLogAction.Unsubscribe });
                // Removing before adding keeps the handler attached only once, however often the
                // selection changes.
                MainVM.Current.ActiveClient.Model.CnnEventLogUpdate -= OnCnnEventLogUpdate;
                MainVM.Current.ActiveClient.Model.CnnEventLogUpdate += OnCnnEventLogUpdate;
            }

            // change name --> filters data transmission from server
            CnnLogName = GetNewName();

            // remove delayed
            lock (PreDnsEventList)
            {
                // All three lists are cleared under the same lock so no queued event survives into
                // the new selection.
                PreDnsEventList.Clear();
                Events.Clear();
                this.EventsAll.Clear();
            }

            // Resetting this shows the "press load" hint again instead of "no data" until the
            // first new batch arrives.
            IsDataUpdateReceived = false;

            // register
            IsNowSelected = timeSelectorItem.ItemType == TimeSelectorItemType.Now; //update buttons


            // Must run after IsNowSelected is set, because Register picks subscribe or GetLogs
            // from that flag.
            Register(true);
        }

        /// <summary>
        /// Event-handler form of the selection change, used by the time selector's event.
        /// </summary>
        private void OnTimeSelectionChanged(object sender, EventArgs e)
        {
            OnTimeSelectionChanged();
        }
        #endregion

        /// <summary>
        /// Fills the filter combo boxes and resets the action and type filters to All.
        /// </summary>
        private void UiInit()
        {
            // combo box init
            ActionFilters.Clear();
            ActionFilters.Add(new CnnLogActionFilterVM() { Action = ActionFilter.All, Name = LangExtension.GetString("CnnLogActionAll") });
            ActionFilters.Add(new CnnLogActionFilterVM() { Action = ActionFilter.Allowed, Name = LangExtension.GetString("CnnLogActionAllowed") });
            ActionFilters.Add(new CnnLogActionFilterVM() { Action = ActionFilter.Denied, Name = LangExtension.GetString("CnnLogActionBlocked") });
            cmbFilterActions.SelectedIndex = 0;
            this.FltAction = ActionFilter.All;

            // combo box init
            TypeFilters.Clear();
            TypeFilters.Add(new CnnLogTypeFilterVM() { Type = TypeFilter.All, Name = LangExtension.GetString("CnnLogTypeAll") });
            TypeFilters.Add(new CnnLogTypeFilterVM() { Type = TypeFilter.Connect, Name = LangExtension.GetString("CnnLogTypeCnn") });
            TypeFilters.Add(new CnnLogTypeFilterVM() { Type = TypeFilter.Accept, Name = LangExtension.GetString("CnnLogTypeAccept") });
            TypeFilters.Add(new CnnLogTypeFilterVM() { Type = TypeFilter.Listen, Name = LangExtension.GetString("CnnLogTypeListen") });
            TypeFilters.Add(new CnnLogTypeFilterVM() { Type = TypeFilter.Closed, Name = LangExtension.GetString("CnnLogTypeClosed") });
            cmbFilterTypes.SelectedIndex = 0;

            // Offers data thresholds 0 to 10, then 20, 50, 100, 200, 300, 500 and 1000, 18 values
            // in all; 0 means no data filter.
            for (ushort i = 0; i < 11; ++i)
                DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = i });

            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 20 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 50 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 100 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 200 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 300 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 500 });
            DataValueFilters.Add(new CnnLogDataValueFilterVM() { Value = 1000 });

            // One entry per unit from the first enum value up to Gigabyte.
            for (ByteUnits units = 0; units <= ByteUnits.Gigabyte; ++units)
                DataUnitsFilters.Add(new CnnLogDataUnitsFilterVM() { Units = units });

            // Value 0 (no filter) and the first unit start selected, so FilterEvent always finds
            // a unit once a value is picked.
            foreach (var cmb in cmbValList.Concat(cmbUniList))
                cmb.SelectedIndex = 0;

            // UI init
            this.FltType = TypeFilter.All;

            
        }
        #region IModule implementation
        /// <summary>
        /// Runs when the module starts: it builds the filter lists, attaches the update handler and
        /// begins in the live mode.
        /// </summary>
        void IModule.OnStarted()
        {

            UiInit();

            // timer
            dTimer.Interval = TimeSpan.FromMilliseconds(2000);
            // The tick handler sends a plain poll request carrying the current name and the last
            // batch time.
            dTimer.Tick += WT_DTimer_Tick2;

            if (MainVM.Current.ActiveClient != null)
            {
                // Removing before adding keeps the handler from being attached twice if the module
                // starts again.
                MainVM.Current.ActiveClient.Model.CnnEventLogUpdate -= OnCnnEventLogUpdate;
                MainVM.Current.ActiveClient.Model.CnnEventLogUpdate += OnCnnEventLogUpdate;
            }

            // Starts live and running; manual loading is set on so that a later switch to a past
            // range waits for the load button.
            IsStatsManualUpdate = IsNowUpdateRunning = true; //start with now
            TimeSelector.SelectedItem = TimeSelector.Items.FirstOrDefault(x => x.ItemType == TimeSelectorItemType.Now);
            // Now mode is also set directly, so the button and message state match it at once.
            this.IsNowSelected = true;
        }

        /// <summary>
        /// Accepts one batch of events: checks it is meant for this view, stores and filters the
        /// events, keeps the list size bounded and, in Now mode, asks for the next batch.
        /// </summary>
        private void OnCnnEventLogUpdate(object sender, CnnEventLogUpdateEventArgs e)
        {
            // The service raises this on its own thread; the lists and combo boxes are the UI's.
            if (!Dispatcher.CheckAccess())
            {
                // Re-enters this same method on the UI thread with the same arguments and leaves
                // this call.
                Dispatcher.BeginInvoke(new Action(() => OnCnnEventLogUpdate(sender, e)));
                return;
            }

            if (TimeSelector.SelectedItem == null)
                return;

            // A batch with no name is a broadcast and is accepted only in Now mode.
            if (String.IsNullOrEmpty(e.Name))
                if (isNowSelected == false)
                    return;

            // A named batch must carry the current name, so replies to an earlier selection are
            // dropped.
            if (String.IsNullOrEmpty(e.Name) == false) // if it is empty we send to all
                if (e.Name != CnnLogName)
                    return;

            // Saved before the events are processed, so the follow-up subscribe continues from
            // this batch.
            LastBatchTime = e.LastEventTime;

            if (e.Events != null)
            {
                foreach (CnnLogEvent evt in e.Events)
                {
                    CnnLogEventVM entry = new CnnLogEventVM(evt);
                    // Events loaded for a past range are marked with IsClosedFromDB, live events
                    // are not.
                    entry.IsClosedFromDB = !isNowSelected;

                    // For a selected span longer than 30 hours each row is flagged to show its
                    // date as well; this needs both StartTime and EndTime to have values.
                    if ((TimeSelector.EndTime - TimeSelector.StartTime).Value.TotalHours > 30) // if the interval is longer than a day...
                        entry.IsDisplayDate = true;

                    EventsAll.Add(entry);

                    if (FilterEvent(entry)) Events.Add(entry);
                }
            }

            // If there are too many events, delete the first half (the oldest).
            if (EventsAll.Count > MaxDisplayedEvents)
            {
                // Example: with 10001 stored events the loop keeps indices 5000 to 10000, i.e. the
                // newest 5001, and rebuilds Events only from those.
                var eventsTmp = new ObservableCollection<CnnLogEventVM>();
                // events that are filtered remains filtered
                Events.Clear();
                for (int i = EventsAll.Count/2; i < EventsAll.Count; ++i)
                {
                    eventsTmp.Add(EventsAll[i]);
                    if (FilterEvent(EventsAll[i])) Events.Add(EventsAll[i]);
                }
                // The trimmed collection replaces the old one, so EventsAll afterwards refers to a
                // new object.
                EventsAll = eventsTmp;
            }

            if (isNowSelected) // if already selected from combo box
            {
                AdjustScroll();

                // In live mode each accepted batch triggers the next subscribe request, which
                // keeps the stream going.
                MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime, Action = CnnLogAction.Subscribe });
            }
            else if(e.Finished == true)
            {
                // For a past range the view scrolls only once the service reports that all results
                // have been sent.
                AdjustScroll();
            }

            // Set last, after all events have been added, so the "no data" text is judged on the
            // final count.
            IsDataUpdateReceived = true;
        }

        /// <summary>
        /// Sends a request with only the name and last batch time and no action.
        /// </summary>
        private void WT_DTimer_Tick2(object sender, EventArgs e)
        {
            if (MainVM.Current.ActiveClient != null)
            {
                MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime});
                
            }
        }

        /// <summary>
        /// Scrolls to the last item only when something is listed and the auto-scroll toggle is
        /// checked; an unset (null) toggle counts as off.
        /// </summary>
        private void AdjustScroll()
        {
            if (this.Events.Count > 0)
                if (ChkBtnAutoscroll.IsChecked.HasValue)
                    if (ChkBtnAutoscroll.IsChecked.Value)
                    {
                        // Takes the item at position Events.Count - 1 of the list view, i.e. the
                        // newest filtered event.
                        var listViewItem = this.lvEventList.Items.GetItemAt(this.Events.Count - 1);
                        this.lvEventList.ScrollIntoView(listViewItem);
                    }
        }

        void IModule.OnIsShownChanged(bool isShown)
        {
        }

        /// <summary>
        /// Detaches the update handler, ends the subscription under the current name and stops the
        /// lookup threads.
        /// </summary>
        void IModule.OnStopped()
        {
            // unsubscribe
            if (MainVM.Current.ActiveClient != null)
            {
                MainVM.Current.ActiveClient.Model.CnnEventLogUpdate -= OnCnnEventLogUpdate;
                MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Time = LastBatchTime, Action = CnnLogAction.Unsubscribe });
            }
            StopThreads();
        }
        #endregion

        #region ListViewItem Commands

        /// <summary>
        /// Opens the editor for the rule whose InternalId equals the event's RuleId, or shows a
        /// warning if no rule id is set or no such rule is found.
        /// </summary>
        private void OnCommandShowRule(object sender, ExecutedRoutedEventArgs e)
        {
            var item = lvEventList.SelectedItem;
            CnnLogEventVM evm = item as CnnLogEventVM;
            if (evm != null)
            {
                if (evm.RuleId > 0)
                {
                    var rvm = MainVM.Current.ActiveClient.Rules.FirstOrDefault(x => x.Model.InternalId == evm.RuleId);
                    if (rvm != null)
                    {
                        DefaultCommands.Edit(this, rvm);
                    }
                    else
                    {
                        UIHelper.ShowWarning(this, "rvm == null");
                    }
                }
                else
                {
                    UIHelper.ShowWarning(this, $"{nameof(OnCommandShowRule)}");
                }
            }
        }

        /// <summary>
        /// Opens the editor for the event's FilterInfo; a missing rule id or FilterInfo shows a
        /// warning instead.
        /// </summary>
        private void OnCommandShowFilter(object sender, ExecutedRoutedEventArgs e)
        {
            var evm = lvEventList.SelectedItem as CnnLogEventVM;
            if(evm != null)
            {
                if(evm.RuleId > 0 )
                {
                    var fvm = evm.FilterInfo;

                    if (fvm != null)
                    {
                        DefaultCommands.Edit(this, fvm);
                    }
                    else
                    {
                        UIHelper.ShowWarning(this, "fvm == null");
                    }
                }
                else
                {
                    UIHelper.ShowWarning(this, $"{nameof(OnCommandShowFilter)}");
                }
            }
            //else  we dont know if we have been called from some controls
        }

        /// <summary>
        /// Enabled only for a selected event with a non-zero RuleId.
        /// </summary>
        private void CommandShowRuleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var evm = lvEventList.SelectedItem as CnnLogEventVM;

            e.CanExecute = evm != null && evm.RuleId != 0;
        }

        /// <summary>
        /// Enabled only for a selected event whose model carries a non-zero filter id.
        /// </summary>
        private void CommandShowFilterCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var evm = lvEventList.SelectedItem as CnnLogEventVM;

            e.CanExecute = evm != null && evm.Model.filterId != 0;
        }

        private void CommandShowAppCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Returns whether an event passes every active filter: action, type, data in and out, and
        /// each search word; the first failing test returns false.
        /// </summary>
        private bool FilterEvent(CnnLogEventVM ev)
        {
            // action
            if (FltAction == ActionFilter.Allowed &&
                ev.Model.fwAction != FwAction.Allow)
                return false;
            // The Denied choice keeps both Block and Drop events.
            if (FltAction == ActionFilter.Denied &&
                ev.Model.fwAction != FwAction.Block &&
                ev.Model.fwAction != FwAction.Drop)
                return false;

            // type
            if (FltType != TypeFilter.All && (int)FltType != (int)ev.Model.type)
                return false;

            // data
            List<ulong> values = new List<ulong>() { ev.DataIn, ev.DataOut };

            // Loop index 0 checks DataIn and index 1 checks DataOut, matching the order of the
            // combo box lists; a value index of 0 skips that direction.
            for(int i = 0; i < 2; ++i)
                if (cmbValList[i].SelectedIndex > 0)
                {
                    var valFlt = cmbValList[i].SelectedValue as CnnLogDataValueFilterVM;
                    var unitsFlt = cmbUniList[i].SelectedValue as CnnLogDataUnitsFilterVM;

                    // Condition index 0 keeps only events above the threshold, any other index
                    // keeps only events at or below it. Example: value 5 with a unit size of 1024
                    // gives 5120, so under index 0 an event with 4000 bytes is hidden.
                    if (cmbConList[i].SelectedIndex == 0)
                    {
                        if (values[i] <= valFlt.Value * ByteValueConverter.GetUnitSize(unitsFlt.Units))
                            return false;
                    }
                    else
                    {
                        if (values[i] > valFlt.Value * ByteValueConverter.GetUnitSize(unitsFlt.Units))
                            return false;
                    }

                }

            // search

            foreach (var fltString in TextFilters)
                if (ev.AppName.IndexOf(fltString, StringComparison.OrdinalIgnoreCase) < 0 &&
                    ev.RemoteAddress.IndexOf(fltString, StringComparison.OrdinalIgnoreCase) < 0 &&
                    ev.LocalAddress.IndexOf(fltString, StringComparison.OrdinalIgnoreCase) < 0 &&
                    (ev.Country == null || ev.Country.IndexOf(fltString, StringComparison.OrdinalIgnoreCase) < 0))
                    return false;

            return true;
        }

        /// <summary>
        /// Rebuilds Events from EventsAll with the current filters, keeping the arrival order.
        /// </summary>
        private void FilterEvents()
        {
            Events.Clear();
            foreach (var ev in EventsAll)
                if (FilterEvent(ev))
                    Events.Add(ev);
        }

        private void LvEventList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion

        #region UI event handlers

        /// <summary>
        /// Clicking an already selected row clears the selection and scrolls to the newest item;
        /// marking the event handled keeps the default click from selecting the row again.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            if (lvi != null)
            {
                if (lvi.IsSelected)
                {
                    lvEventList.SelectedItem = null;
                    var listViewItem = this.lvEventList.Items.GetItemAt(this.Events.Count - 1);
                    this.lvEventList.ScrollIntoView(listViewItem);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The list is filtered again only when a different action is picked.
        /// </summary>
        private void CmbFilterActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CnnLogActionFilterVM selected = cmbFilterActions.SelectedItem as CnnLogActionFilterVM;

            if (selected != null && selected.Action != this.FltAction)
            {
                this.FltAction = selected.Action;
                FilterEvents();
            }
        }

        /// <summary>
        /// The list is filtered again only when a different type is picked.
        /// </summary>
        private void CmbFilterTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CnnLogTypeFilterVM selected = cmbFilterTypes.SelectedItem as CnnLogTypeFilterVM;

            if (selected != null && selected.Type != this.FltType)
            {
                this.FltType = selected.Type;
                FilterEvents();
            }
        }

        /// <summary>
        /// An empty box gives no words and so no text filter; repeated spaces give empty words, and
        /// these match every event because IndexOf of an empty string returns 0.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txtBoxFilterString = txtBoxFilter.Text;

            TextFilters.Clear();

            foreach (var str in txtBoxFilterString.Split(' '))
                if (txtBoxFilterString.Length > 0)
                    TextFilters.Add(str);

            FilterEvents();
        }

        /// <summary>
        /// Only the shown lists are cleared; the subscription and name stay, so later batches fill
        /// the list again.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            Events.Clear();
            EventsAll.Clear();
        }

        /// <summary>
        /// Needs an app id on the event and an active client, then opens the info view for the
        /// event's AppInfo or warns if none is attached.
        /// </summary>
        private void OnCommandShowApp(object sender, ExecutedRoutedEventArgs e)
        {
            CnnLogEventVM ev = lvEventList.SelectedItem as CnnLogEventVM;

            if (ev != null)
            {
                if (ev.Model.appId != null && MainVM.Current.ActiveClient != null)
                {
                    if (ev.AppInfo != null)
                    {
                        DefaultCommands.ShowInfoView(ev.AppInfo);
                    }
                    else
                    {
                        UIHelper.ShowWarning(this, "AppInfo == null");
                    }
                }
                else
                {
                    UIHelper.ShowWarning(this, $"{nameof(OnCommandShowApp)}");
                }
            }
        }

        private void ChkBtn_Checked(object sender, RoutedEventArgs e)
        {
            this.AdjustScroll();
        }

        /// <summary>
        /// Exports the currently shown (filtered) events as comma-separated lines after the export
        /// dialog is confirmed.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            CnnLogExportWindow window = new CnnLogExportWindow();

            window.Owner = Window.GetWindow(this);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            window.ShowDialog();

            // The dialog sets this flag only when the user chose to save; otherwise nothing is
            // written.
            if (window._saveToFile == false)
                return;

            try
            {
                // Paths shorter than three characters are skipped without a message.
                if (window.TxtBoxSaveLocation.Text.Length >= 3)
                {
                    string saveLocation = window.TxtBoxSaveLocation.Text.TrimEnd('\\');
                    // Trailing backslashes are trimmed so exactly one separator is added; the "s"
                    // time format gives yyyy-MM-ddTHH:mm:ss, and its colons are replaced because
                    // Windows file names cannot contain them.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(saveLocation + @"\CnnLog-" + DateTime.Now.ToLocalTime().ToString("s").Replace(":", "-") + ".txt"))
                    {
                        // Add headers
                        sw.WriteLine(
                               LangExtension.GetString("CnnLogHdrTime") + ", " +
                               LangExtension.GetString("CnnLogHdrAppName") + ", " +
                               LangExtension.GetString("CnnLogHdrEvent") + ", " +
                               LangExtension.GetString("CnnLogHdrLocalAddress") + ", " +
                               LangExtension.GetString("CnnLogHdrRemoteAddress") + ", " +
                               LangExtension.GetString("CnnHistHdrHostName") + ", " +
                               LangExtension.GetString("InfoCnnCountryColon").TrimEnd(':')
                            );

                        foreach (CnnLogEventVM cnne in this.Events)
                            sw.WriteLine(CopyRowToString(cnne));
                    }
                }
            }
            catch (Exception exc)
            {
                // Any error from creating or writing the file is shown as a message rather than
                // thrown.
                UIHelper.ShowError(this, exc.Message);
            }
        }




        private void StartThreads()
        {
        }

        /// <summary>
        /// Takes threads off the front of the list one at a time, aborting each and waiting at most
        /// 50 ms for it, then empties the queued events under their lock.
        /// </summary>
        private void StopThreads()
        {
            while (ReverseDNSThreads.Count > 0)
            {
                Thread t = ReverseDNSThreads[0];
                ReverseDNSThreads.RemoveAt(0);
                t.Abort();
                t.Join(50);
            }

            lock (PreDnsEventList)
                PreDnsEventList.Clear();
        }

        /// <summary>
        /// In Now mode it toggles the live subscription; in the historical mode it toggles manual
        /// loading, and the property setter sends the request when loading becomes automatic.
        /// </summary>
        private void BtnStartStop_Click(object sender, RoutedEventArgs e)
        {
            if (isNowSelected)
            {
                IsNowUpdateRunning = !IsNowUpdateRunning;

                if (IsNowUpdateRunning)
                {
                    Register(true);
                    StartThreads();
                }
                else
                {
                    Register(false);
                    StopThreads();
                }

            }
            else // mode with historical data
            {
                IsStatsManualUpdate = !IsStatsManualUpdate;
            }
        }

        private void OnCommandCopyIpAddress(object sender, ExecutedRoutedEventArgs e)
        {
            var ev = lvEventList.SelectedItem as CnnLogEventVM;

            // Any exception from the clipboard is swallowed, so a failed copy leaves the clipboard
            // unchanged without a message.
            if (ev != null && ev.RemoteAddress != null)
                try
                {
                    System.Windows.Clipboard.SetText(ev.RemoteAddress.ToString());
                }
                catch { }
        }

        /// <summary>
        /// Sends the selected event's remote address and host name to a connection info window,
        /// reusing an open one or creating it, then brings that window to the front.
        /// </summary>
        private void OnCommandWhois(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var fe = sender as FrameworkElement;
                if (fe != null)
                {
                    var ev = lvEventList.SelectedItem as CnnLogEventVM;

                    if (ev != null && ev.RemoteAddress != null)
                    {
                        // try to get the app window opened already
                        LayoutWindow win = LayoutWindow.All.FirstOrDefault(x => x.Module?.Instance is CnnInfoControl) ?? MainWindow.MainWindow.Current.CreateWindow("CnnInfo");
                        // If the window's module is not a CnnInfoControl, the address is not
                        // added, but the window is still shown.
                        CnnInfoControl cnnInfo = win.Module.Instance as CnnInfoControl;

                        if (cnnInfo != null)
                            cnnInfo.ViewModel.Add(ev.Model.rAddr.ToString(), ev.RemoteHostname);

                        win.Show();
                        win.WindowState = WindowState.Normal;
                        win.Activate();
                    }
                }

            }
            catch (Exception exc)
            {
                UIHelper.ShowError(MainWindow.MainWindow.Current, exc);
            }
        }

        /// <summary>
        /// Copies all selected rows, one per line; the result stays null until the first row, so
        /// there is no leading newline and nothing is copied when no event is selected.
        /// </summary>
        private void OnCommandCopyWholeRow(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string resultString = null;

                foreach (var ev in lvEventList.SelectedItems)
                {
                    var entryToCopy = (ev as CnnLogEventVM);
                    if (entryToCopy != null)
                    {
                        if (resultString == null)
                            resultString = "";
                        else
                            resultString += "\n";

                        resultString += CopyRowToString(entryToCopy);
                    }
                }

                if (resultString != null)
                {
                    System.Windows.Clipboard.SetText(resultString);
                }
            }
            catch { }
        }

        /// <summary>
        /// Joins the fields with ", " in the same column order as the export header; a missing host
        /// name or country is written as "-".
        /// </summary>
        private string CopyRowToString(CnnLogEventVM ev)
        {
            // time, app, action, local, remote, hostname, country
            return ""
                + ev.Time        + ", "
                + ev.AppName     + ", "
                + ev.FwActionFormatted + ", "
                + ev.LocalAddress + ", "
                + ev.RemoteAddress + ", "
                + (ev.RemoteHostname != null ? ev.RemoteHostname : "-") + ", "
                + (ev.Country != null ? ev.Country : "-");
        }



        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// False until the first custom range is chosen; Register then seeds both pickers with the
        /// current time and later reads them.
        /// </summary>
        bool _customInitialized = false; //initial user entry of custom start and end time


        /// <summary>
        /// Applying a custom range is handled as a full time selection change: new name, cleared
        /// lists and a new request.
        /// </summary>
        private void BtnCustomTimeSet_Click(object sender, RoutedEventArgs e)
        {
            OnTimeSelectionChanged();
        }

        /// <summary>
        /// Sends the GetLogs request that Register withholds while manual loading is on.
        /// </summary>
        private void BtnManual_Click(object sender, RoutedEventArgs e)
        {
            if (IsStatsManualUpdate == false || isNowSelected) // Request an update only in manual mode with historical data
                return;

            if (MainVM.Current.ActiveClient != null)
            {
                MainVM.Current.ActiveClient.Model.GetCnnLog(new CnnLogEventFilter() { Name = CnnLogName, Action = CnnLogAction.GetLogs, Time = this.TimeSelector.StartTime.Value, TimeInvervals = GetStatsTimeIntervals() });
            }
        }
        #endregion

        #region text box number validation funcs
        /// <summary>
        /// Blocks any typed text containing a character other than 0 to 9, by marking the input as
        /// handled.
        /// </summary>
        private void txtBoxNumberValidation(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The data filters are read straight from the combo boxes in FilterEvent, so any change to
        /// them just re-runs the filtering.
        /// </summary>
        private void cmbDataInValuesFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterEvents();
        }

        private void cmbDataInUnitsFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterEvents();
        }

        private void cmbDataInCondFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterEvents();
        }
        #endregion
    }
}
