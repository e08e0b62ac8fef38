/*
 * StatsItemType runs from None to All across ten kinds, and the two selector enums each hold only
 * Dummy.
 */
namespace NLClientApp.Stats
{
	public enum StatsItemType
	{
		None,
        App,
        Ip,
        AppIp,
        Port,
        User,
        Filter,
        Country,
        Forward,
		All,
    }

	public enum HoursOfDaySelectorType
	{
		Dummy,
	}

	public enum DaysOfWeekSelectorType
	{
		Dummy,
	}
}
