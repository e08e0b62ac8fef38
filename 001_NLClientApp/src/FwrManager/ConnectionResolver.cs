/*
 * CreateRuleType picks None, Rule or Temp; FwrVmFlags holds two separate bits that can be set
 * together.
 */
using System;

namespace NLClientApp.FwrManager
{
	public enum CreateRuleType
	{
		None,
		Rule,
		Temp,
	}

    [Flags]
    public enum FwrVmFlags
    {
        IsPresent = 0x01,
        Ignored = 0x02
    }
}
