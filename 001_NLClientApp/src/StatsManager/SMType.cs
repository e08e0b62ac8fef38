/*
 * Twelve operation kinds; Unknown is value 0 and so the default of an unset field.
 */
namespace NLClientApp.StatsManager
{
	public enum SMType
	{
		Unknown,
		Compact,
		Delete,
		Merge,
		Check,
		Repair,
		DeleteDatabase,
		EnableCompression,
		ImportNL4DB,
		GetDBInfo,
		DeleteDataByTime,
		ChangeLocation,
    }
}
