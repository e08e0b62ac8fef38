/*
 * Two filter enums, each starting with All (value 0): one for connection event type, one for
 * allowed or denied action.
 */
namespace NLClientApp.CnnLog
{
	public enum TypeFilter
	{
		All,
		Connect,
		Accept,
		Listen,
		Closed,

	}

	public enum ActionFilter
	{
		All,
		Denied,
		Allowed
	}
}
