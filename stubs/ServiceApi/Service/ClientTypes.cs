// Stand-in for the service client API library (connection state, change notices, priority
// settings and chart data of NLClient), written from its callers in 00*/src.
using System;

namespace NetLimiter.Service
{
    public enum NLServiceState
    {
        Created = 0,
        Opened,
        Closed,
        ShuttingDown
    }

    [Serializable]
    public class NLException : Exception
    {
        public NLException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A stored filter that was added, updated or removed.
    /// </summary>
    public class FilterUpdateInfo
    {
        public FilterUpdateInfo(Filter filter)
        {
            Filter = filter;
        }

        /// <summary>A copy of the stored filter.</summary>
        public Filter Filter { get; }
    }

    /// <summary>
    /// Argument of NLClient.FilterAdded, FilterUpdated and FilterRemoved.
    /// </summary>
    public class FilterUpdateEventArgs : EventArgs
    {
        public FilterUpdateEventArgs(FilterUpdateInfo info)
        {
            Info = info;
        }

        public FilterUpdateInfo Info { get; }
    }

    /// <summary>
    /// A stored rule that was added, updated or removed, and the Id of the filter it belongs to.
    /// Also the result of NLClient.UpdateRule.
    /// </summary>
    public class RuleUpdateInfo
    {
        public RuleUpdateInfo(string filterId, Rule rule)
        {
            FilterId = filterId;
            Rule = rule;
        }

        public string FilterId { get; }

        /// <summary>A copy of the stored rule.</summary>
        public Rule Rule { get; }
    }

    /// <summary>
    /// Argument of NLClient.RuleAdded, RuleUpdated and RuleRemoved.
    /// </summary>
    public class RuleUpdateEventArgs : EventArgs
    {
        public RuleUpdateEventArgs(RuleUpdateInfo info)
        {
            Info = info;
        }

        public RuleUpdateInfo Info { get; }
    }

    public enum PriorityReactionSpeedType
    {
        Low,
        Normal,
        Fast,
        Dynamic
    }

    /// <summary>
    /// How the service shares bandwidth between priorities. The percentages are the bandwidth
    /// shares of the reservation and of the critical, high and normal priorities.
    /// </summary>
    [Serializable]
    public class PrioritySettings
    {
        public int ReservationPercent { get; set; } = 5;

        public int CriticalPercent { get; set; } = 40;

        public int HighPercent { get; set; } = 70;

        public int NormalPercent { get; set; } = 90;

        public PriorityReactionSpeedType ReactionSpeedType { get; set; } = PriorityReactionSpeedType.Normal;

        public bool Adaptive { get; set; } = true;

        public bool UseNewMethod { get; set; } = true;

        public bool UseReservationWhenIdle { get; set; }

        internal PrioritySettings Copy()
        {
            return (PrioritySettings)MemberwiseClone();
        }
    }

    /// <summary>
    /// Direction of a flow; the index into ChartData.Data.
    /// </summary>
    public enum NLFlowDir
    {
        In = 0,
        Out = 1
    }

    /// <summary>
    /// The recent per-second rates of a node, newest first: Data[dir][0] is the second that ended
    /// at UtcTime, Data[dir][1] the one before, and so on.
    /// </summary>
    public class ChartData
    {
        public ChartData(DateTime utcTime, uint[] dataIn, uint[] dataOut)
        {
            UtcTime = utcTime;
            Data = new uint[][] { dataIn, dataOut };
        }

        public DateTime UtcTime { get; }

        public uint[][] Data { get; }

        /// <summary>The samples of one direction, or null when the node has none.</summary>
        public uint[] GetData(NLFlowDir dir)
        {
            return Data[(int)dir];
        }
    }
}
