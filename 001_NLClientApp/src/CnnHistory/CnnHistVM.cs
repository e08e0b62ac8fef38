namespace NLClientApp.CnnHistory
{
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
