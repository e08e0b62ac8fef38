/*
 * Five unit steps, Single through Tera, numbered 0 to 4 in the order declared.
 */
namespace NLClientApp.Stats
{
	public enum StatsUnitsType
	{
		Single,
		Kilo,
		Mega,
		Giga,
		Tera,
	}
}
