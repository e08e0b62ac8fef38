/*
 * Enumerations that pick the statistics time range, time grouping, grouping key, payload or
 * overhead view, traffic direction and the order of the filter tree's top-level groups.
 */
namespace NLClientApp.Stats
{
    public enum StatsSimpleTimeType
    {
        LastHour,
        Last12Hours,
        Last24Hours,
        Today,
        ThisWeek,
        ThisMonth,
        LastMonth,
        ThisYear,
        All,
        Custom
    }

    public enum StatsDisplayTimeByType
    {
        Normal,
        Hours24,
    }

    public enum StatsDisplayByType
    {
        Apps,
        Users,
        Countries,
    }

    public enum StatsDataViewType
    {
        All,
        Payload,
        Overhead,
    }
    public enum StatsStreamType
    {
        Down,
        Up,
        Both,
    }

    public enum StatsFilterPositionByType
    {
        Zones,
        Apps,
        Users,
        Filters,
        Networks,
        Protocols,
        /// <summary>
        /// Count must stay last, because StatsVM loops up to it and reaches each filter tree group
        /// by the position of these members.
        /// </summary>
        Count
    }
}
