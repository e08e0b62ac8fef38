// Stand-in for the service client API library (quota states and firewall requests), written
// from its callers in 00*/src.
using System;
using CoreLib.Net;

namespace NetLimiter.Service
{
    /// <summary>
    /// The state of one quota rule: how much it has counted and whether it overflowed.
    /// </summary>
    [Serializable]
    public class QuotaState
    {
        public string QuotaRuleId { get; set; }

        /// <summary>Bytes counted so far (the largest one for per-connection/process/app quotas).</summary>
        public long Total { get; set; }

        public bool IsOverflow { get; set; }

        /// <summary>How many counters the quota keeps (one per connection, process or app when
        /// its filter is per-type); GetQuotaStateDetails takes an index below it.</summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// One counter of a quota rule (for a per-type filter, the counter of one connection,
    /// process or application).
    /// </summary>
    [Serializable]
    public class QuotaStateDetails
    {
        public string QuotaRuleId { get; set; }

        public int Ix { get; set; }

        public long Total { get; set; }

        public bool IsOverflow { get; set; }

        public int IsOverflowCount { get; set; }

        /// <summary>Identifies the counter inside the service; 0 when the quota is not per-type.</summary>
        public long QuotaPtr { get; set; }

        public string ApplicationPath { get; set; }

        public uint ProcessId { get; set; }

        public ulong NodeId { get; set; }

        public IPAddress LocalAddress { get; set; }

        public IPAddress RemoteAddress { get; set; }

        public ushort LocalPort { get; set; }

        public ushort RemotePort { get; set; }
    }

    /// <summary>
    /// A connection the firewall holds until the user allows or denies it.
    /// </summary>
    [Serializable]
    public class FirewallRequest
    {
        public string ApplicationPath { get; set; }

        public uint ProcessId { get; set; }

        public IPAddress LocalAddress { get; set; }

        public IPAddress RemoteAddress { get; set; }

        public ushort LocalPort { get; set; }

        public ushort RemotePort { get; set; }

        public ConnectionType ConnectionType { get; set; }
    }
}
