// Stand-in for the service client API library (traffic statistics queries and results), written
// from its callers in 00*/src.
using System;
using System.Collections.Generic;
using CoreLib.Net;

namespace NetLimiter.Service
{
    /// <summary>
    /// The length of one bar of a statistics query: Step0 10 minutes, Step1 15, Step2 20, Step3 30,
    /// Step4 an hour, Step5 a day, Step6 a week, Step7 a month, Step8 a year.
    /// </summary>
    public enum StatsTimeStep
    {
        Step0,
        Step1,
        Step2,
        Step3,
        Step4,
        Step5,
        Step6,
        Step7,
        Step8
    }

    public enum StatsQueryResultType
    {
        AppDataList,
        UserDataList,
        AppIpPortDataList,
        PortDataList,
        TimePeriodDataList
    }

    public enum StatsQueryFinishReason
    {
        Done,
        Stopped,
        Reset
    }

    [Serializable]
    public class StatsTimeInterval
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    /// <summary>
    /// The time range of a statistics query and the step it is split by.
    /// </summary>
    [Serializable]
    public class StatsQueryTime
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public StatsTimeStep Step { get; set; }

        /// <summary>The ranges to read instead of Start-End; null or empty means Start-End.</summary>
        public List<StatsTimeInterval> TimeInvervals { get; set; }
    }

    /// <summary>
    /// A statistics query; its results arrive on NLClient.StatsQueryUpdate under its Name.
    /// </summary>
    [Serializable]
    public class Stats2Query
    {
        public Stats2Query()
        {
            ResultTypes = new List<StatsQueryResultType>();
            FirstDayOfMonth = 1;
        }

        public string Name { get; set; }

        public StatsQueryTime Time { get; set; }

        public List<StatsQueryResultType> ResultTypes { get; private set; }

        /// <summary>The traffic to count; null counts all of it.</summary>
        public Filter Filter { get; set; }

        /// <summary>Milliseconds between partial results.</summary>
        public int ResponseTime { get; set; }

        /// <summary>The day (1-31) monthly steps begin on.</summary>
        public ushort FirstDayOfMonth { get; set; }
    }

    public class Stats2ResultDataTime
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    public class Stats2ResultDataApp
    {
        public ushort InternalId { get; set; }

        public string Path { get; set; }

        /// <summary>The SID in text form; null or empty for a plain application.</summary>
        public string Sid { get; set; }

        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    public class Stats2ResultDataUser
    {
        public ushort InternalId { get; set; }

        public string Sid { get; set; }

        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    public class Stats2ResultDataPort
    {
        public ushort Port { get; set; }

        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    public class Stats2ResultDataAppIpPort
    {
        /// <summary>Index into Stats2Results.IpLookUpTable.</summary>
        public uint IpIx { get; set; }

        public ulong In { get; set; }

        public ulong Out { get; set; }
    }

    /// <summary>
    /// A remote address of a statistics result: IpV6 when it is an IPv6 address, otherwise
    /// IpV4 with the first octet in the high byte.
    /// </summary>
    public class Stats2IpLookUpItem
    {
        public IPAddress IpV6 { get; set; }

        public uint IpV4 { get; set; }

        public string Domain { get; set; }
    }

    /// <summary>
    /// The (partial or final) results of a statistics query.
    /// </summary>
    public class Stats2Results
    {
        public Stats2Results()
        {
            TimePeriods = new List<Stats2ResultDataTime>();
            Apps = new List<Stats2ResultDataApp>();
            Users = new List<Stats2ResultDataUser>();
            Ports = new List<Stats2ResultDataPort>();
            AppIpPorts = new List<Stats2ResultDataAppIpPort>();
            IpLookUpTable = new List<Stats2IpLookUpItem>();
        }

        public List<Stats2ResultDataTime> TimePeriods { get; set; }

        public List<Stats2ResultDataApp> Apps { get; set; }

        public List<Stats2ResultDataUser> Users { get; set; }

        public List<Stats2ResultDataPort> Ports { get; set; }

        public List<Stats2ResultDataAppIpPort> AppIpPorts { get; set; }

        public List<Stats2IpLookUpItem> IpLookUpTable { get; set; }

        public ulong TotalIn { get; set; }

        public ulong TotalOut { get; set; }
    }

    /// <summary>
    /// What a statistics query update carries.
    /// </summary>
    public class StatsQueryResults
    {
        public StatsQueryResults(Stats2Results results2)
        {
            Results2 = results2;
        }

        public Stats2Results Results2 { get; private set; }
    }

    public class StatsQueryUpdateEventArgs : EventArgs
    {
        public StatsQueryUpdateEventArgs(string queryName, StatsQueryResults results, bool finished, StatsQueryFinishReason finishReason)
        {
            QueryName = queryName;
            Results = results;
            Finished = finished;
            FinishReason = finishReason;
        }

        public string QueryName { get; private set; }

        /// <summary>The results so far; null when the update only reports the end.</summary>
        public StatsQueryResults Results { get; private set; }

        public bool Finished { get; private set; }

        public StatsQueryFinishReason FinishReason { get; private set; }
    }

    /// <summary>
    /// A summary of the statistics database.
    /// </summary>
    public class Stats2DbInfo
    {
        public string Path { get; set; }

        public ulong FileSize { get; set; }

        public DateTime FirstData { get; set; }

        public DateTime LastData { get; set; }

        public IEnumerable<Stats2DbApp> Apps { get; set; }
    }

    public class Stats2DbApp
    {
        public ushort Id { get; set; }

        public string Path { get; set; }

        /// <summary>The SID in text form, or null.</summary>
        public string Sid { get; set; }
    }

    /// <summary>
    /// A summary of an old-format statistics database file.
    /// </summary>
    public class StatsDbFileInfo
    {
    }

    /// <summary>
    /// Results of an old-format statistics query: result sets of (description, data) values.
    /// </summary>
    public class StatsResultList
    {
        public List<StatsResult> Results { get; }
    }

    public class StatsResult
    {
        public List<StatsResultValue> Values { get; }
    }

    public class StatsResultValue
    {
        public StatsResultKey X { get; set; }

        public StatsResultData Y { get; set; }

        public long RowCountV4 { get; set; }

        public long RowCountV6 { get; set; }
    }

    public class StatsResultKey
    {
        public StatsResultDescription Description { get; set; }
    }

    public class StatsResultDescription
    {
        /// <summary>For application results, the application path.</summary>
        public string DescString { get; set; }
    }

    /// <summary>Bytes, with the protocol overhead (OH) counted apart.</summary>
    public class StatsResultData
    {
        public ulong DataIn { get; set; }

        public ulong DataInOH { get; set; }

        public ulong DataOut { get; set; }

        public ulong DataOutOH { get; set; }
    }
}
