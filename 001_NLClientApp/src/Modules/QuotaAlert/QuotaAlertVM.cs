/*
 * Backs the alert window for one quota rule. ShowWindow creates the topmost window and starts a
 * background loader that fetches quota state details from the rule's client every second, or
 * sooner when Refresh or shutdown signals it, and posts each result to the synchronization context
 * captured on the calling thread. There OnDetailsLoaded copies totals, application, process,
 * connection and overflow data into notifying properties. Closing the window stops and joins the
 * loader and reports to the manager, and OnRuleUpdated reopens the window when the quota starts
 * overflowing and, for auto-closing alerts, shuts it when overflow ends.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using CoreLib.Net;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Properties;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.QuotaAlert
{
    public class QuotaAlertVM : ViewModel
    {

        private QuotaAlertManager _manager;
        private QuotaAlertWindow _wnd;
        private SynchronizationContext _synCtx;
        /// <summary>
        /// Wakes the loader before its one-second wait ends; set by Refresh, by shutdown and once
        /// at loader start so the first fetch is immediate.
        /// </summary>
        private AutoResetEvent _event = new AutoResetEvent(false);
        /// <summary>
        /// Doubles as the run flag: the loader loop exits once it sees this field null.
        /// </summary>
        private Thread _loaderThr;
        private ByteValueConverter _byteConverter = new ByteValueConverter() { UnitsSource = ByteUnitsSource.AutoBytes, AddUnits = true };

        /// <summary>
        /// Last addresses and ports given to InitAddrs, compared on the next call to decide which
        /// strings to rebuild.
        /// </summary>
        private IPAddress _la = null, _ra = null;
        private ushort _lp = 0, _rp = 0;
        private bool _isOverflow;
        private bool _isEnabled;

        /// <summary>
        /// Taken from the autoClose argument; when true, the window closes as soon as an updated
        /// rule stops overflowing.
        /// </summary>
        public bool IsAlert { get; protected set; }

        public bool IsOverflow
        {
            get { return _isOverflow; }
            set { SetProperty(ref _isOverflow, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public QuotaAlertVM(QuotaAlertManager manager, QuotaRuleVM quotaRule, bool autoClose = false)
        {
            if (manager == null || quotaRule == null) throw new ArgumentNullException();

            _manager = manager;
            QuotaRule = quotaRule;
            IsAlert = autoClose;
        }

        /// <summary>
        /// Closes the window when the client owning the rule's filter reports its service as
        /// closed.
        /// </summary>
        private void OnServiceStateChange(object sender, ClientArgs e)
        {
            if (e.Client.Model.State == NLServiceState.Closed)
            {
                if (QuotaRule.Filter.Client == e.Client)
                {
                    _wnd.Close();
                }
            }
        }

        /// <summary>
        /// Swaps in the new rule, then compares overflow states: false to true activates the
        /// window, true to true changes nothing, and a non-overflowing new rule closes the window
        /// only for auto-closing alerts.
        /// </summary>
        public void OnRuleUpdated(QuotaRuleVM quotaOld, QuotaRuleVM quotaNew)
        {
            QuotaRule = quotaNew;

            if (quotaNew.IsOverflow)
            {
                if (!quotaOld.IsOverflow)
                {
                    ActivateWindow();
                }
            }
            else 
            {
                if (IsAlert) _wnd.Close();
            }


        }

        /// <summary>
        /// Restores a minimized window and shows it; ShowWindow must already have created the
        /// window.
        /// </summary>
        public void ActivateWindow()
        {
            _wnd.WindowState = WindowState.Normal;
            _wnd.Show();
        }

        public void Close()
        {
            _wnd.Close();
        }

        /// <summary>
        /// Reuses the open window if there is one, so repeated calls only show it again and leave a
        /// single loader running.
        /// </summary>
        public void ShowWindow()
        {
            if (_wnd == null)
            {
                _wnd = new QuotaAlertWindow(this);
                _wnd.Closed += _wnd_Closed;
                _wnd.Topmost = true;
            }

            _wnd.Show();

            StartLoaderThread();
        }



        /// <summary>
        /// Unhooks and forgets the window first, so a later ShowWindow builds a new one, then stops
        /// the loader before the manager is told.
        /// </summary>
        private void _wnd_Closed(object sender, EventArgs e)
        {
            _wnd.Closed -= _wnd_Closed;
            _wnd = null;

            StopLoaderThread();

            _manager.OnQuotaAlertClosed(this);
        }

        private void StartLoaderThread()
        {
            // Captured from the caller on each call; if that thread has no context, loaded details
            // are never delivered.
            _synCtx = SynchronizationContext.Current;

            if (_loaderThr == null)
            {
                _loaderThr = new Thread(LoadThread);
                _loaderThr.Start();
            }
        }

        private void StopLoaderThread()
        {
            if (_loaderThr != null)
            {
                // Clearing the field before the signal makes the woken loader see null and leave
                // its loop; Join then waits for that to happen.
                var thr = _loaderThr;
                _loaderThr = null;

                _event.Set();
                thr.Join();
            }
        }

        public void Refresh()
        {
            _event.Set();
        }

        private void LoadThread(object obj)
        {
            _event.Set();

            while (true)
            {
                // Returns after one second or when signalled, whichever comes first.
                _event.WaitOne(1000);

                if (_loaderThr == null) break;

                QuotaStateDetails details = null;

                // Any fetch error is swallowed and leaves details null, which OnDetailsLoaded
                // ignores; the request names the index of the detail currently shown.
                try
                {
                    details = QuotaRule.Filter.Client.Model.GetQuotaStateDetails(QuotaRule.Model.Id, this._detailsIx);
                }
                catch { }

                if (_synCtx != null)
                {
                    // Post does not wait for the UI thread, so the loader goes straight back to
                    // waiting.
                    _synCtx.Post((state) => { OnDetailsLoaded(details); }, null);
                }
            }
        }


        private void OnDetailsLoaded(QuotaStateDetails details)
        {
            // Ignores empty results and details for another rule, comparing ids case-sensitively.
            if (details != null && string.Compare(QuotaRule.Model.Id, details.QuotaRuleId, false) == 0)
            {
                InitTotal(details.Total, QuotaRule.Quota);

                AppPath = details.ApplicationPath;
                ProcessId = details.ProcessId;
                OverflowCount = details.IsOverflowCount;
                DetailsIx = details.Ix;
                NodeId = details.NodeId;
                IsOverflow = details.IsOverflow;
                IsEnabled = QuotaRule.IsEnabled;

                // The quota pointer is only taken for per-type filters; connection addresses only
                // for per-connection filters with a nonzero pointer, otherwise they are cleared.
                if (QuotaRule.Filter.PerType != FilterPerType.None)
                {
                    QuotaPtr = details.QuotaPtr;
                }

                if (QuotaRule.Filter.PerType == FilterPerType.Connection && details.QuotaPtr != 0)
                {
                    InitAddrs(details.LocalAddress, details.RemoteAddress, details.LocalPort, details.RemotePort);
                }
                else
                {
                    InitAddrs(null, null, 0, 0);
                }
            }
        }




        private int _overflowCount;
        /// <summary>
        /// True from two overflows up, e.g. a count of 2 or 3.
        /// </summary>
        public bool IsMultiOverflow => _overflowCount > 1;

        public int OverflowCount
        {
            get { return _overflowCount; }
            set
            {
                if (_overflowCount != value)
                {
                    // Read before the change so IsMultiOverflow is announced only when it flips,
                    // e.g. 1 to 2 but not 2 to 3.
                    var b = IsMultiOverflow;
                    _overflowCount = value;
                    OnPropertyChanged(nameof(OverflowCount));

                    if (b != IsMultiOverflow)
                    {
                        OnPropertyChanged(nameof(IsMultiOverflow));
                    }
                }
            }
        }



        private QuotaRuleVM _quotaRule;

        public QuotaRuleVM QuotaRule
        {
            get { return _quotaRule; }
            set
            {
                if (_quotaRule != value)
                {
                    _quotaRule = value;
                    OnPropertyChanged(nameof(QuotaRule));
                    // TimePeriod is computed from the rule, so it is announced with it.
                    OnPropertyChanged(nameof(TimePeriod));
                }
            }
        }

        /// <summary>
        /// The quota's period: its reset condition (the first time condition whose action is
        /// Matched) as its type and when it falls, e.g. "Day of month: 1, 00:00"; "Never" when the
        /// quota has none.
        /// </summary>
        public string TimePeriod
        {
            get
            {
                var cond = QuotaRule.Model.Conditions.OfType<TimeCondition>().FirstOrDefault(x => x.Action == RuleConditionAction.Matched);
                if (cond == null)
                    return Strings.RuleEdQuotaResetTimeCondNever;

                // The resource key joins a fixed prefix with the condition type's enum name.
                string type = Strings.ResourceManager.GetString("RuleConditionTimeType" + cond.TimeConditionType);
                // The stored time is turned into local time before formatting.
                DateTime time = cond.Time.ToLocalTime();
                switch (cond.TimeConditionType)
                {
                    // These types show only their name, with no day or time.
                    case TimeConditionType.Ever:
                    case TimeConditionType.TimeSpan:
                        return type;
                    case TimeConditionType.Days:
                        return type + ": " + string.Join(", ", cond.Days.Select(d => CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(d))) + " " + time.ToShortTimeString();
                    case TimeConditionType.Weekly:
                        return type + ": " + CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(time.DayOfWeek) + " " + time.ToShortTimeString();
                    case TimeConditionType.DayOfMonth:
                        return type + ": " + cond.DayOfMonth + ", " + time.ToShortTimeString();
                    default:
                        // Other types show the local date and time in the culture's short general
                        // format.
                        return type + ": " + time.ToString("g");
                }
            }
        }



        public long Total { get; protected set; }
        public string TotalStr { get; protected set; }

        public long Quota { get; protected set; }
        public string QuotaStr { get; protected set; }

        /// <summary>
        /// Clamped at zero, so 1200 bytes used of a 1000 byte quota leaves 0.
        /// </summary>
        public long RemainingBytes => Math.Max(0, Quota - Total);

        public double TotalPercent { get; protected set; }
        public string TotalPercentStr { get; protected set; }

        public void InitTotal(long total, long quota)
        {
            // The null check forces the first formatting even when the total is 0, which matches
            // the default Total.
            if (Total != total || TotalStr == null)
            {
                Total = total;
                TotalStr = _byteConverter.Convert((double)Total);

                OnPropertyChanged(nameof(Total));
                OnPropertyChanged(nameof(TotalStr));
            }

            if (Quota != quota)
            {
                Quota = quota;
                QuotaStr = _byteConverter.Convert(Quota);

                OnPropertyChanged(nameof(Quota));
                OnPropertyChanged(nameof(QuotaStr));
            }

            // Raised on every call since it depends on both values.
            OnPropertyChanged(nameof(RemainingBytes));

            // Used part as a fraction: 750 of 1000 bytes gives 0.75, which P0 formats as 75
            // percent; a zero quota gives 0.
            var newPercent = Quota > 0 ? ((double)Total / Quota) : 0.0;

            if (newPercent != TotalPercent)
            {
                TotalPercent = newPercent;
                TotalPercentStr = TotalPercent.ToString("P0");
                OnPropertyChanged(nameof(TotalPercentStr));
            }
        }







        private string _appPath = null;

        public bool HasAppPath => !string.IsNullOrEmpty(_appPath);

        public string AppName { get; protected set; }

        public string AppPath
        {
            get { return _appPath; }
            set
            {
                var hasAppPath = HasAppPath;

                if (_appPath != value)
                {
                    _appPath = value;
                    OnPropertyChanged(nameof(AppPath));

                    if (hasAppPath != HasAppPath)
                    {
                        OnPropertyChanged(nameof(HasAppPath));
                    }
                }

                // The display name is rebuilt on every set, even when the path is unchanged: the
                // matching client application's description, found by case-insensitive path, or
                // the fallback Application.
                AppName = null;

                if (_appPath != null)
                {
                    var app = _quotaRule.Filter.Client.Apps.FirstOrDefault(x => string.Compare(_appPath, x.FilePath, true) == 0);

                    if (app != null && !string.IsNullOrEmpty(app.FileDescription))
                    {
                        AppName = app.FileDescription;
                    }
                }

                if (AppName == null)
                {
                    AppName = "Application";
                }

                OnPropertyChanged(nameof(AppName));
            }
        }



        private uint _processId = 0;

        /// <summary>
        /// A process id of 0 means none is known.
        /// </summary>
        public bool HasProcessId => _processId != 0;

        public uint ProcessId
        {
            get { return _processId; }
            set
            {
                var b = HasProcessId;

                if (_processId != value)
                {
                    _processId = value;

                    OnPropertyChanged(nameof(ProcessId));

                    if (b != HasProcessId)
                    {
                        OnPropertyChanged(nameof(HasProcessId));
                    }
                }
            }
        }



        public string LocalAddrStr { get; protected set; }
        public string RemoteAddrStr { get; protected set; }

        public bool HasAddrs => LocalAddrStr != null || RemoteAddrStr != null;

        /// <summary>
        /// The rows of the window's connection list: this detail's connection, shown while it has
        /// addresses.
        /// </summary>
        public QuotaAlertVM[] Connections => new[] { this };

        public void InitAddrs(IPAddress la, IPAddress ra, ushort lp, ushort rp)
        {
            var hasAddr = HasAddrs;

            if (la != null)
            {
                if (_la == null || _la != la || _lp != lp)
                {

                    LocalAddrStr = la.ToString();

                    if (lp > 0)
                    {
                        LocalAddrStr += " : " + lp.ToString();
                    }

                    OnPropertyChanged(nameof(LocalAddrStr));
                }
            }
            else if (_la != null)
            {
                LocalAddrStr = null;

                OnPropertyChanged(nameof(LocalAddrStr));
            }




            if (ra != null)
            {
                if (_ra == null || _ra != ra || _rp != rp)
                {
                    RemoteAddrStr = ra.ToString();

                    if (rp > 0)
                    {
                        RemoteAddrStr += " : " + rp.ToString();
                    }

                    OnPropertyChanged(nameof(RemoteAddrStr));
                }
            }
            else if (_ra != null)
            {
                RemoteAddrStr = null;

                OnPropertyChanged(nameof(RemoteAddrStr));
            }


            // Stored after the comparisons above so the next call compares against these values.
            _la = la;
            _ra = ra;

            _lp = lp;
            _rp = rp;

            if (hasAddr != HasAddrs)
            {
                OnPropertyChanged(nameof(HasAddrs));
            }
        }





        /// <summary>
        /// True for any per-type mode of the rule's filter other than None.
        /// </summary>
        public bool IsPerType => _quotaRule.Filter.PerType != FilterPerType.None;

        /// <summary>
        /// Fixed English text naming what an ignore would cover under the filter's per-type mode.
        /// </summary>
        public string IgnoreTitle
        {
            get
            {
                switch (_quotaRule.Filter.PerType)
                {
                    case FilterPerType.Connection: return "The quota will be ignored in case of this connection.";
                    case FilterPerType.Process: return "The quota will be ignored in case of this process.";
                    case FilterPerType.Application: return "The quota will be ignored in case of this application.";
                    default: return "The quota will be ignored in this case.";
                }
            }
        }




        private long _quotaPtr = 0;

        /// <summary>
        /// A zero pointer counts as none.
        /// </summary>
        public bool HasQuotaPtr => _quotaPtr != 0;

        public long QuotaPtr
        {
            get { return _quotaPtr; }
            set
            {
                if (_quotaPtr != value)
                {
                    var b = HasQuotaPtr;

                    _quotaPtr = value;
                    OnPropertyChanged(nameof(QuotaPtr));

                    if (b != HasQuotaPtr)
                    {
                        OnPropertyChanged(nameof(HasQuotaPtr));
                    }
                }
            }
        }





        private bool _applyToAll;

        public bool ApplyToAll
        {
            get { return _applyToAll; }
            set { SetProperty(ref _applyToAll, value); }
        }



        /// <summary>
        /// Index sent with every details request; it is overwritten from each result's Ix.
        /// </summary>
        private int _detailsIx;

        public int DetailsIx
        {
            get { return _detailsIx; }
            set
            {
                if (_detailsIx != value)
                {
                    _detailsIx = value;

                    // Announces DetailsOrder, the shown form of this index.
                    OnPropertyChanged(nameof(DetailsOrder));
                }
            }
        }

        /// <summary>
        /// One-based for display, e.g. index 0 shows 1.
        /// </summary>
        public int DetailsOrder => _detailsIx + 1;


        /// <summary>
        /// Copied from each loaded detail.
        /// </summary>
        public ulong NodeId { get; set; }


    }

}
