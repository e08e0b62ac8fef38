using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using CoreLib.IPTools;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Properties;
using NLClientApp.Core.ViewModels;
using NLClientApp.Stats.TimeSelector;

namespace NLClientApp.CnnHistory
{
    /// <summary>
    /// One row of the connection history: the traffic of an application with one remote address
    /// and port in the selected time range (times local).
    /// </summary>
    public class CnnHistItem : ViewModel
    {
        private ulong _dataIn;
        private ulong _dataOut;
        private DateTime _firstTransfer;
        private DateTime _lastTransfer;
        private string _location;
        private string _hostname;

        public AppId AppId { get; set; }

        public string AppName { get; set; }

        public IPAddress Ip { get; set; }

        public ushort Port { get; set; }

        public string PortDesc { get; set; }

        public ulong DataIn
        {
            get { return _dataIn; }
            set { SetProperty(ref _dataIn, value); }
        }

        public ulong DataOut
        {
            get { return _dataOut; }
            set { SetProperty(ref _dataOut, value); }
        }

        public DateTime FirstTransfer
        {
            get { return _firstTransfer; }
            set { SetProperty(ref _firstTransfer, value); }
        }

        public DateTime LastTransfer
        {
            get { return _lastTransfer; }
            set { SetProperty(ref _lastTransfer, value); }
        }

        public string Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        public string Hostname
        {
            get { return _hostname; }
            set { SetProperty(ref _hostname, value); }
        }
    }

    /// <summary>
    /// The connection history of the node selected in the main window (an application, instance,
    /// connection, or a node with a filter: a filter, zone or network; all traffic for the others):
    /// the connection log of the selected time range summed up per application, remote address and
    /// remote port.
    /// </summary>
    public class CnnHistVM : ViewModel
    {
        private readonly Dictionary<Tuple<AppId, IPAddress, ushort>, CnnHistItem> _rows = new Dictionary<Tuple<AppId, IPAddress, ushort>, CnnHistItem>();

        public TimeSelectorVM TimeSelector { get; } = new TimeSelectorVM(TimeSelectorItemType.ValueHour, TimeSelectorItemType.LastHour);

        public ObservableCollection<CnnHistItem> Items { get; } = new ObservableCollection<CnnHistItem>();

        /// <summary>Only this application's connections are shown, when set.</summary>
        public AppId AppFilter { get; private set; }

        /// <summary>Only connections with this remote address are shown, when set.</summary>
        public IPAddress AddressFilter { get; private set; }

        /// <summary>Only connections this filter matches are asked for, when set.</summary>
        public Filter NodeFilter { get; private set; }

        /// <summary>The name of the last connection-log request; replies under other names are old.</summary>
        public string RequestName { get; private set; }

        public void SetNode(object node)
        {
            if (node is ActivityNode)
                node = ((ActivityNode)node).Node;

            AppFilter = null;
            AddressFilter = null;
            NodeFilter = null;
            if (node is NLAppNodeVM appNode)
            {
                if (!appNode.AppNode.IsForward)
                    AppFilter = appNode.AppNode.AppId;
            }
            else if (node is NLInstNodeVM instNode)
            {
                if (!instNode.Model.Parent.IsForward)
                    AppFilter = instNode.Model.Parent.AppId;
            }
            else if (node is NLCnnNodeVM cnnNode)
            {
                AppFilter = cnnNode.Model.Parent.Parent.AppId;
                AddressFilter = cnnNode.Model.RemoteAddress?.ToSystemNetAddress();
            }
            else if (node is AppVM app)
            {
                AppFilter = app.AppId;
            }
            else if (node is INodeWithFilter withFilter)
            {
                NodeFilter = withFilter.CreateNodeFilter()?.Model;
            }
        }

        /// <summary>
        /// Clears the rows and gives the request for the connection log of the selected range,
        /// under a new name.
        /// </summary>
        public CnnLogEventFilter NewRequest()
        {
            Items.Clear();
            _rows.Clear();
            TimeSelector.UpdateDateTime();
            RequestName = "CnnHist-" + Guid.NewGuid();
            StatsQueryTime time = TimeSelector.GetStatsQueryTime();
            return new CnnLogEventFilter
            {
                Name = RequestName,
                Action = CnnLogAction.GetLogs,
                Time = time.Start,
                TimeInvervals = new List<StatsTimeInterval> { new StatsTimeInterval { Start = time.Start, End = time.End } },
                Filter = NodeFilter
            };
        }

        /// <summary>
        /// Adds a reply to the last request to the rows and returns the rows it created; null
        /// when the reply belongs to another request. Connections without a remote address
        /// (listening) are left out; the data counts come from the close events.
        /// </summary>
        public List<CnnHistItem> Add(CnnEventLogUpdateEventArgs e)
        {
            if (RequestName == null || e.Name != RequestName)
                return null;

            var added = new List<CnnHistItem>();
            if (e.Events == null)
                return added;

            foreach (CnnLogEvent evt in e.Events)
            {
                if (evt.rAddr == null)
                    continue;
                IPAddress ip = evt.rAddr.ToSystemNetAddress();
                if (AppFilter != null && !AppFilter.Equals(evt.appId))
                    continue;
                if (AddressFilter != null && !AddressFilter.Equals(ip))
                    continue;

                var key = Tuple.Create(evt.appId, ip, evt.rPort);
                CnnHistItem row;
                if (!_rows.TryGetValue(key, out row))
                {
                    row = new CnnHistItem
                    {
                        AppId = evt.appId,
                        AppName = GetAppName(evt.appId),
                        Ip = ip,
                        Port = evt.rPort,
                        PortDesc = PortDict.GetPortData(evt.rPort)?.Description,
                        FirstTransfer = evt.startTime.ToLocalTime(),
                        LastTransfer = evt.endTime.ToLocalTime(),
                        Hostname = string.IsNullOrEmpty(evt.rAddrName) ? null : evt.rAddrName
                    };
                    _rows.Add(key, row);
                    Items.Add(row);
                    added.Add(row);
                }
                if (evt.startTime.ToLocalTime() < row.FirstTransfer)
                    row.FirstTransfer = evt.startTime.ToLocalTime();
                if (evt.endTime.ToLocalTime() > row.LastTransfer)
                    row.LastTransfer = evt.endTime.ToLocalTime();
                if (evt.type == CnnEventType.Closed)
                {
                    row.DataIn += evt.dataIn;
                    row.DataOut += evt.dataOut;
                }
            }
            return added;
        }

        public static string GetColumnName(CnnHistColumn column)
        {
            switch (column)
            {
                case CnnHistColumn.AppName: return Strings.CnnHistHdrAppName;
                case CnnHistColumn.Ip: return Strings.CnnHistHdrIPAddr;
                case CnnHistColumn.Port: return Strings.CnnHistHdrPort;
                case CnnHistColumn.PortDesc: return Strings.CnnHistHdrPortDesc;
                case CnnHistColumn.DataIn: return Strings.CnnHistHdrDataIn;
                case CnnHistColumn.DataOut: return Strings.CnnHistHdrDataOut;
                case CnnHistColumn.FirstTransfer: return Strings.CnnHistHdrFirstTransfer;
                case CnnHistColumn.LastTransfer: return Strings.CnnHistHdrLastTrasfer;
                case CnnHistColumn.Location: return Strings.CnnHistHdrLocation;
                default: return Strings.CnnHistHdrHostName;
            }
        }

        private static string GetAppName(AppId appId)
        {
            if (appId == null)
                return null;
            return MainVM.Current.ActiveClient?.GetAppInfo(appId)?.Name ?? appId.Path;
        }
    }

    /// <summary>
    /// Connection history columns; values follow declaration order.
    /// </summary>
    public enum CnnHistColumn
    {
        AppName,
        Ip,
        Port,
        PortDesc,
        DataIn,
        DataOut,
        FirstTransfer,
        LastTransfer,
        Location,
        Hostname,
        /// <summary>
        /// ColumnNum is one past the last real column, so it equals the number of columns before it
        /// (10).
        /// </summary>
        ColumnNum
    }

    public enum IpDataUpdaterTaskType
    {
        None,
        Hostname,
        Location,
        ResultLoad,
    }
}
