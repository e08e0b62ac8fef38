namespace NLClientApp.StatsManager
{
    /// <summary>
    /// What the statistics manager window is doing: the operation last started from its
    /// application list.
    /// </summary>
    public class StatsManagerState
    {
        public SMType Type { get; set; }
    }
}
