/*
 * Eleven column ids: Name, then In/Out pairs for rate, total, limit and Fw, then Priority and
 * Status.
 */
namespace NLClientApp.Activity
{
	public enum ActivityColumnId
	{
		Name,
		RateIn,
		RateOut,
		TotalIn,
		TotalOut,
		LimitIn,
		LimitOut,
		FwIn,
		FwOut,
		Priority,
		Status,
	}
}
