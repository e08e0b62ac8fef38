// Stand-in for the service client API library (connection log), written from its callers in
// 00*/src.
using System;
using System.Collections.Generic;
using CoreLib.Net;
using NLInfoTools;

namespace NetLimiter.Service
{
    /// <summary>
    /// What a connection-log request asks for. The default (0) is Subscribe: send the events
    /// after the given time and keep sending new ones.
    /// </summary>
    public enum CnnLogAction
    {
        Subscribe = 0,
        Unsubscribe = 1,
        GetLogs = 2
    }

    /// <summary>
    /// The kind of a logged connection event. The numbers match the connection log's type
    /// filter (Connect 1, Accept 2, Listen 3, Closed 4).
    /// </summary>
    public enum CnnEventType
    {
        Unknown = 0,
        Cnn = 1,
        Accept = 2,
        Listen = 3,
        Closed = 4
    }

    /// <summary>
    /// A request for connection-log events; replies arrive on NLClient.CnnEventLogUpdate under
    /// the same Name.
    /// </summary>
    [Serializable]
    public class CnnLogEventFilter
    {
        public string Name { get; set; }

        public CnnLogAction Action { get; set; }

        /// <summary>UTC; events after this time are sent.</summary>
        public DateTime Time { get; set; }

        /// <summary>For GetLogs: the time ranges to read from the log.</summary>
        public List<StatsTimeInterval> TimeInvervals { get; set; }

        /// <summary>For GetLogs: only the events of the connections this filter matches; null for all.</summary>
        public Filter Filter { get; set; }
    }

    /// <summary>
    /// One logged connection event.
    /// </summary>
    [Serializable]
    public class CnnLogEvent
    {
        public AppId appId;

        public CnnEventType type;

        public FwAction fwAction;

        /// <summary>UTC.</summary>
        public DateTime startTime;

        /// <summary>UTC.</summary>
        public DateTime endTime;

        /// <summary>Filter.InternalId of the filter whose rule acted; 0 when none.</summary>
        public uint filterId;

        /// <summary>Filter.Id of that filter.</summary>
        public string filterGuid;

        /// <summary>Rule.InternalId of the rule that acted; 0 when none.</summary>
        public uint ruleId;

        /// <summary>Rule.Id of that rule.</summary>
        public string ruleGuid;

        public IPAddress lAddr;

        public ushort lPort;

        public IPAddress rAddr;

        public ushort rPort;

        public string rAddrName;

        public ulong dataIn;

        public ulong dataOut;

        public Location remLocation;

        /// <summary>The process and node of the event's connection, kept by the in-process host for a log request's filter.</summary>
        internal uint processId;

        internal ulong nodeId;
    }

    public class CnnEventLogUpdateEventArgs : EventArgs
    {
        public CnnEventLogUpdateEventArgs(string name, IEnumerable<CnnLogEvent> events, DateTime lastEventTime, bool finished)
        {
            Name = name;
            Events = events;
            LastEventTime = lastEventTime;
            Finished = finished;
        }

        /// <summary>The request's Name; empty when the events go to every subscriber.</summary>
        public string Name { get; private set; }

        public IEnumerable<CnnLogEvent> Events { get; private set; }

        /// <summary>UTC time of the last event sent so far.</summary>
        public DateTime LastEventTime { get; private set; }

        /// <summary>True on the last reply to a GetLogs request.</summary>
        public bool Finished { get; private set; }
    }
}
