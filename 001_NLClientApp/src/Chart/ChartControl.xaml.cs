/*
 * Draws a live download and upload traffic chart for the node selected in the main view model. A
 * background thread wakes every 2666 ms, or sooner when signalled. On each pass it fetches the
 * node's ChartData, merges new samples into two per-stream linked lists and builds Visifire point
 * collections. It then posts them in a SyncContextData to the UI thread, which assigns them to the
 * chart and lets the worker produce the next batch. OnStarted must run first, because it captures
 * the chart, the UI context and the settings. OnStopped or closing the main window ends the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Locktime.Wpf.Controls;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NLClientApp.Options;
using NLClientApp.TrafficChart2;
using NetLimiter.Service;
using Visifire.Charts;

namespace NLClientApp.Chart
{
    /// <summary>
    /// Carries the point collections and axis interval sizes built on the worker thread to
    /// SetUpdatedDataToChart on the UI thread; index 0 is the download stream and 1 the upload
    /// stream.
    /// </summary>
    public class SyncContextData
    {
        public DataPointCollection[] Data;
        public double[] YAxisIntervals;
        public double XAxisInterval;

        public SyncContextData(DataPointCollection[] data, double[] yAxisIntervals, double xAxisIntervals)
        {
            Data = data;
            YAxisIntervals = yAxisIntervals;
            XAxisInterval = xAxisIntervals;
        }
    }
    /// <summary>
    /// Interaction logic for ChartControl.xaml
    /// </summary>
    public partial class ChartControl : UserControl, IModule
    {
    /// <summary>
    /// Only hooks the view model's change notifications; the chart, threading and settings are set
    /// up later in OnStarted.
    /// </summary>
    public ChartControl()
    {
        InitializeComponent();
        _chartVM.PropertyChanged += PropertyChangedEventHandler;
    }

    public void OnStarted()
    {
        // _chart has to be assigned before SetStreamType and SetChartStyle below, which
        // dereference it.
        _chart = MyChart;
        // Captured so the worker thread can later Post chart updates back to the thread that
        // called OnStarted.
        _syncContext = SynchronizationContext.Current;
        this.DataContext = _chartVM;
        _units.ByteUnits = GeneralSettings.Default.ByteUnits;

        // A selected item that is not an NLNodeVM leaves _selectedNodeId at 0, so the worker
        // fetches nothing until OnSelectedNodeChanged supplies a node.
        NLNodeVM node = MainVM.Current.SelectedNode as NLNodeVM;
        if (node != null)
        {
            _selectedNodeId = node.Id;
            // Makes the worker's first pass clear the point lists and reset _lastChartUpdate, so
            // the node's full sample history is loaded.
            _selectedNodeChanged = true;
        }

        TimePeriodInSeconds = ChartTimePeriod.TimeInSeconds(ChartSettings.Default.TimePerType);
        SetStreamType(ChartSettings.Default.StreamType);
        SetChartStyle(ChartSettings.Default.StyleType);

        _isWorking = true;
        // Starts paused when the main window is already minimized; the worker then idles until
        // OnMainWindowStateChanged or OnIsShownChanged clears the flag.
        _paused = Application.Current.MainWindow.WindowState == WindowState.Minimized;
        // The thread starts only after the chart, the context and the settings above are in place,
        // because ThreadWorker reads all of them.
        _thread = new Thread(ThreadWorker);
        _thread.Start();

        MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
        Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
        Application.Current.MainWindow.Closing += OnAppClosing;
        ChartSettings.Default.SettingsChanged += OnSettingsChanged;
    }

    private void OnSettingsChanged(object sender, System.EventArgs e)
    {
        // Only a change of time window forces a reload: the flag makes the worker clear its lists,
        // and Set wakes it at once instead of after the period wait. Stream type and style are
        // reapplied on any change, since they only touch the chart.
        if (TimePeriodInSeconds != ChartTimePeriod.TimeInSeconds(ChartSettings.Default.TimePerType))
        {
            TimePeriodInSeconds = ChartTimePeriod.TimeInSeconds(ChartSettings.Default.TimePerType);
            _selectedNodeChanged = true;
            _threadWainEvent.Set();
        }

        SetStreamType(ChartSettings.Default.StreamType);
        SetChartStyle(ChartSettings.Default.StyleType);
    }

    public void OnIsShownChanged(bool isShown)
    {
        // Shares _paused with OnMainWindowStateChanged; whichever runs last decides whether the
        // worker polls.
        _paused = !isShown;
    }

    public void OnStopped()
    {
        ChartSettings.Default.SettingsChanged -= OnSettingsChanged;
        StopWorking();
    }

    /// <summary>
    /// 0 means no node is selected; ThreadWorker and UpdateChart skip fetching while it is 0.
    /// </summary>
    private ulong _selectedNodeId;
    private Visifire.Charts.Chart _chart;
    //  LinkedList<uint>[0] = DOWN stream list for data points
    //  LinkedList<uint>[1] = UP stream list for data points
    //  LinkedList.First = NEW data point
    //  LinkedList.Last = OLD data point
    private LinkedList<uint>[] _dpLists = new LinkedList<uint>[] { new LinkedList<uint>(), new LinkedList<uint>() };
    private Thread _thread;
    private bool _isWorking = true;
    /// <summary>
    /// Signalled to cut the worker's wait short, by a node change, a time-window change or
    /// StopWorking.
    /// </summary>
    private AutoResetEvent _threadWainEvent = new AutoResetEvent(false);

    /// <summary>
    /// Starts signalled so the first UpdateChart does not block; after that only
    /// SetUpdatedDataToChart sets it, so at most one chart update is queued on the UI context at a
    /// time.
    /// </summary>
    private AutoResetEvent _updateChartWainEvent = new AutoResetEvent(true);
    private SynchronizationContext _syncContext;
    /// <summary>
    /// Poll period of the worker loop, used as the timeout of _threadWainEvent.WaitOne.
    /// </summary>
    private int _updatePeriod = 2666; // ms
    private bool _paused;

    /// <summary>
    /// Seconds of history shown, which is also the most points per series that
    /// GenerateDataPointsCollections emits, since it labels every 60th point as one minute.
    /// </summary>
    private int TimePeriodInSeconds = 600;
    private bool _selectedNodeChanged;
    private ChartVM _chartVM = new ChartVM();
    private ByteUnitsConvertor _units = new ByteUnitsConvertor(ByteUnits.Byte);

    /// <summary>
    /// Per stream, the time up to which samples have been merged into _dpLists; UpdateDataPoints
    /// uses the whole seconds since then as the count of new points.
    /// </summary>
    private DateTime[] _lastChartUpdate = new DateTime[] { new DateTime(2012, 1, 1), new DateTime(2012, 1, 1) };


    /// <summary>
    /// Runs on the background thread until StopWorking clears _isWorking. While paused it neither
    /// clears nor fetches but still waits, so a pending node change is applied on the first
    /// unpaused pass.
    /// </summary>
    private void ThreadWorker()
    {
        while (_isWorking)
        {
            if (!_paused)
            {
                if (_selectedNodeChanged)
                {
                    _selectedNodeChanged = false;
                    ClearDataPointList();
                }

                if (_selectedNodeId != 0)
                    UpdateChart();
            }

            // Skips the wait once StopWorking has cleared _isWorking, so the loop exits straight
            // away.
            if (_isWorking)
                _threadWainEvent.WaitOne(_updatePeriod);
        }
    }

    /// <summary>
    /// A selected item that is not an NLNodeVM is ignored and the previous node is kept. No
    /// selection sets the id to 0, which stops fetching. In the other cases the worker is woken to
    /// clear its lists.
    /// </summary>
    private void OnSelectedNodeChanged(object sender, System.EventArgs e)
    {
        if (MainVM.Current.SelectedNode != null)
        {
            NLNodeVM node = MainVM.Current.SelectedNode as NLNodeVM;
            if (node == null)
                return;

            _selectedNodeId = node.Id;
        }
        else
        {
            _selectedNodeId = 0;
        }

        _selectedNodeChanged = true;
        _threadWainEvent.Set();
    }

    /// <summary>
    /// Resetting _lastChartUpdate to a time far in the past makes the next UpdateDataPoints see a
    /// huge gap, which its cap turns into the whole sample array.
    /// </summary>
    private void ClearDataPointList()
    {
        for (int i = 0; i < 2; i++)
        {
            _dpLists[i].Clear();
            _lastChartUpdate[i] = new DateTime(2000, 1, 1);
        }
    }

    /// <summary>
    /// Merges one ChartData snapshot into the two point lists. A null stream array empties that
    /// list. Otherwise the seconds since the last merge, capped at twice the sample count, decide
    /// how many samples are taken, and each becomes two equal half-value points inserted at the
    /// front.
    /// </summary>
    private void UpdateDataPoints(ChartData data)
    {
        for (int i = 0; i < 2; i++)
        {
            if (data.GetData((NLFlowDir)i) == null)
                _dpLists[i].Clear();
            else
            {
                // We need to duplicate each data point because VisiFire first chart Data-Point -> bullshit behaviour
                int numOfNewDataPointsCount = (int)((data.UtcTime - _lastChartUpdate[i]).TotalSeconds);
                numOfNewDataPointsCount = (numOfNewDataPointsCount > data.GetData((NLFlowDir)i).Length * 2) ?
                    data.GetData((NLFlowDir)i).Length * 2 : numOfNewDataPointsCount;
                // Example: 10 seconds and 100 samples give j = 10, 8, 6, 4, inserting samples 4,
                // 3, 2 and 1 two points each, with sample 1 ending up newest; an odd count such as
                // 5 acts like 4, and sample 0 is never taken.
                for (int j = numOfNewDataPointsCount; j >= 4; j -= 2)
                {
                    _dpLists[i].AddFirst(data.Data[i][j / 2 - 1] / 2);
                    _dpLists[i].AddFirst(data.Data[i][j / 2 - 1] / 2);
                }

                // Keeps at most 3600 points per stream by dropping the oldest ones from the end.
                while (_dpLists[i].Count > 3600)
                    _dpLists[i].RemoveLast();

                // Stored two seconds before the snapshot time, so the next count includes those
                // seconds again: with snapshots 2.666 s apart the next count is about 4.67,
                // truncated to 4, which adds sample 1 as two points.
                _lastChartUpdate[i] = data.UtcTime.AddSeconds(-2);
            }
        }
    }

    /// <summary>
    /// Returns the smallest 1024 × 2^k that splits the peak into at most 8 intervals; for example
    /// 20000 tries 1024 (19.5), 2048 (9.8), then returns 4096 (4.9). A peak of 0 returns 1024.
    /// </summary>
    private double GetYAxisIntervalSizeFromMaxValue(uint v)
    {
        double size = 1024;
        while (true)
        {
            if (v / size <= 8)
                return size;

            size *= 2;
        }
    }

    /// <summary>
    /// Maps the window length to an X-axis step using whole minutes: 20, 60 or 300 s give 60, 600 s
    /// gives 120, 1200 s gives 300, and more than 30 minutes gives 600.
    /// </summary>
    private double GetXAxisIntervalSize(int v)
    {
        int minutes = v / 60;
        if (minutes > 30)
            return 600;
        else if (minutes > 10)
            return 300;
        else if (minutes > 5)
            return 120;
        else
            return 60;
    }
    // Async
    private SyncContextData GenerateDataPointsCollections()
    {
        // Runs on the worker thread and reads _dpLists newest first. Every 60th point gets an X
        // label: the first gets the origin text, later ones the minute count (60 → 1, 120 → 2).
        // Each stream's Y interval comes from the largest value among the points emitted.
        DataPointCollection[] dpCollections = new DataPointCollection[] { new DataPointCollection(), new DataPointCollection() };
        double[] yAxisIntervals = new double[] { 0, 0 };

        for (int i = 0; i < 2; i++)
        {
            uint yAxisMaxValue = 0;
            int timeIterator = 0;

            foreach (uint dp in _dpLists[i])
            {
                LightDataPoint vdp = new LightDataPoint();
                if (timeIterator % 60 == 0)
                {
                    if (timeIterator == 0)
                        vdp.AxisXLabel = LangExtension.GetString("TrafficChartXAxisOrigin"); 
                    else
                        vdp.AxisXLabel = string.Format(LangExtension.GetString("TrafficChartXAxisMinuteLabel"), timeIterator / 60d);
                }

                if (yAxisMaxValue < dp)
                    yAxisMaxValue = dp;

                vdp.YValue = dp;
                dpCollections[i].Add(vdp);
                timeIterator++;

                // Checked after adding, so exactly TimePeriodInSeconds points are emitted when the
                // list is long enough, and the last one still counts towards the peak.
                if (timeIterator >= TimePeriodInSeconds)
                    break;
            }
            yAxisIntervals[i] = GetYAxisIntervalSizeFromMaxValue(yAxisMaxValue);
        }

        return new SyncContextData(dpCollections, yAxisIntervals, GetXAxisIntervalSize(TimePeriodInSeconds));
    }

    // sync
    private void SetUpdatedDataToChart(object o)
    {
        // Runs on the UI thread through the Post in UpdateChart and replaces each series' points
        // wholesale instead of appending.
        SyncContextData data = o as SyncContextData;
        if (data.Data != null)
        {
            if (data.Data[0] != null)
            {
                _chart.Series[0].DataPoints = data.Data[0];
                _chart.AxesY[0].Interval = data.YAxisIntervals[0];
                _chart.Series[0].UpdateLayout();
            }

            if (data.Data[1] != null)
            {
                _chart.Series[1].DataPoints = data.Data[1];
                _chart.Series[1].UpdateLayout();
            }

            _chart.AxesX[0].Interval = data.XAxisInterval;

        }
        // Set even when nothing was applied, so the worker waiting in UpdateChart is released
        // every time this callback runs.
        _updateChartWainEvent.Set();
    }

    // async
    private void UpdateChart()
    {
        // No fetch happens without both a selected node and an active client.
        if (_selectedNodeId != 0 && MainVM.Current.ActiveClient != null)
        {
            _updateChartWainEvent.WaitOne(); // Wait till sync called, do not overload sync context queue
            _updateChartWainEvent.Reset();
            // The snapshot is merged, turned into collections and posted in that order; the worker
            // builds everything off the UI thread and hands over only the finished collections.
            ChartData ccData = MainVM.Current.ActiveClient.Model.GetChart(_selectedNodeId);
            UpdateDataPoints(ccData);
            SyncContextData data = GenerateDataPointsCollections();
            _syncContext.Post(new SendOrPostCallback(SetUpdatedDataToChart), data);
        }
    }

    /// <summary>
    /// Series 0 carries download and series 1 upload. Both are disabled first and re-enabled by
    /// type, so switching from Both to Up leaves only upload visible. The secondary Y axis is used
    /// only for Both with separate axes; otherwise upload shares the primary axis, whose title is
    /// cleared.
    /// </summary>
    private void SetStreamType(ChartStreamType type)
    {
        DataSeries DLDataSeries = _chart.Series[0];
        DataSeries ULDataSeries = _chart.Series[1];

        ULDataSeries.Enabled = DLDataSeries.Enabled = false; // Disable all

        if (type == ChartStreamType.Both && !ChartSettings.Default.SingleYAxis)
        {
            _chart.AxesY[1].Enabled = true;

            _chart.AxesY[0].Title = LangExtension.GetString("TrafficChartStreamDL");
            _chart.AxesY[1].Title = LangExtension.GetString("TrafficChartStreamUL");

            // With both streams the upload series gets its own secondary axis unless the settings
            // ask for a single one; otherwise it shares the primary one.
            _chart.Series[1].AxisYType = AxisTypes.Secondary;
        }
        else
        {
            _chart.AxesY[0].Title = "";
            _chart.AxesY[1].Enabled = false;
            _chart.Series[1].AxisYType = AxisTypes.Primary;
        }

        if (type == ChartStreamType.Down || type == ChartStreamType.Both)
        {
            _chart.Series[0].Enabled = true;
        }

        if (type == ChartStreamType.Up || type == ChartStreamType.Both)
        {
            _chart.Series[1].Enabled = true;
        }
    }

    private void SetChartStyle(ChartStyleType type)
    {
        // Both series always share one render mode; an unlisted style falls back to Column inside
        // ChartStyle.GetStyle.
        _chart.Series[1].RenderAs = _chart.Series[0].RenderAs = ChartStyle.GetStyle(type);
    }

    public void PropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }


    /// <summary>
    /// Paused while minimized and resumed on any other state, overwriting whatever OnIsShownChanged
    /// set.
    /// </summary>
    private void OnMainWindowStateChanged(object sender, System.EventArgs e)
    {
        if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            _paused = true;
        else
            _paused = false;
    }

    /// <summary>
    /// Once _isWorking is false, further calls return at once, so OnStopped and window closing can
    /// both call it. It wakes the worker and blocks until the thread ends.
    /// </summary>
    private void StopWorking()
    {
        if (!_isWorking)
            return;

        MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
        Application.Current.MainWindow.StateChanged -= OnMainWindowStateChanged;
        Application.Current.MainWindow.Closing -= OnAppClosing;
        _isWorking = false;
        _threadWainEvent.Set();
        _thread.Join();
    }

    private void OnAppClosing(object sender, System.EventArgs e)
    {
        StopWorking();
    }
	
    /// <summary>
    /// Opens the options dialog modally, with the "ClientChart" page preselected when it exists,
    /// owned by the window that hosts this control.
    /// </summary>
    private void BtnChartOptions(object sender, RoutedEventArgs e)
    {
        OptionsWindow optionsDialog = new OptionsWindow();
        OptionsItem item = optionsDialog.ViewModel.RootItem.All.FirstOrDefault(x => x.Id == "ClientChart");
        if (item != null)
            item.IsSelected = true;
        optionsDialog.Owner = Window.GetWindow(this);
        optionsDialog.ShowDialog();
    }
}
/// <summary>
/// Converter of ByteUnits enumerator to string names
/// </summary>
public class ByteUnitsConvertor
{
    /// <summary>
    /// Set from GeneralSettings in OnStarted and read by ByteUnitsName and ByteUnitsMultiplier.
    /// </summary>
    private ByteUnits _byteUnits;

    public ByteUnitsConvertor(ByteUnits byteUnits)
    {
        _byteUnits = byteUnits;
    }

    public ByteUnits ByteUnits
    {
        get { return _byteUnits; }
        set { _byteUnits = value; }
    }

    /// <summary>
    /// Display name of the current unit; a value outside the listed cases gets a fallback text.
    /// </summary>
    public string ByteUnitsName
    {
        get
        {
            switch (_byteUnits)
            {
                case ByteUnits.Bit:
                    return "bits";
                case ByteUnits.Byte:
                    return "Bytes";
                case ByteUnits.Gbit:
                    return "Gigabits";
                case ByteUnits.Gigabyte:
                    return "GigaBytes";
                case ByteUnits.Kbit:
                    return "Kilobits";
                case ByteUnits.Kilobyte:
                    return "KiloBytes";
                case ByteUnits.Mbit:
                    return "Megabits";
                case ByteUnits.Megabyte:
                    return "MegaBytes";
                default:
                    return "Uknknown";
            }
        }
    }

    /// <summary>
    /// Bytes in one unit, with 1024-based prefixes and each bit unit one eighth of its byte unit:
    /// Kbit is 1024 / 8 = 128 and Gbit is 2^30 / 8 = 134217728. Unlisted values return 1, the same
    /// as Byte.
    /// </summary>
    public double ByteUnitsMultiplier
    {
        get
        {
            switch (_byteUnits)
            {
                case ByteUnits.Bit:
                    return 0.125;
                case ByteUnits.Byte:
                    return 1;
                case ByteUnits.Gbit:
                    return 134217728;
                case ByteUnits.Gigabyte:
                    return 1073741824;
                case ByteUnits.Kbit:
                    return 128;
                case ByteUnits.Kilobyte:
                    return 1024;
                case ByteUnits.Mbit:
                    return 131072;
                case ByteUnits.Megabyte:
                    return 1048576;
                default:
                    return 1;
            }
        }
    }

}
}
