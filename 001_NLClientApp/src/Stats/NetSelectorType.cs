/*
 * Three network kinds: Internet (value 0, the default), Local and Loopback.
 */
namespace NLClientApp.Stats
{
	public enum NetSelectorType
    {
		Internet,
		Local,
		Loopback,
	}
}
