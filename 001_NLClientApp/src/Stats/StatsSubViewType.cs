/*
 * Five statistics sub-views: Apps (value 0, the default), Ips, Ports, Users and Countries.
 */
namespace NLClientApp.Stats
{
	public enum StatsSubViewType
	{
		Apps,
		Ips,
		Ports,
		Users,
		Countries,
	}
}
