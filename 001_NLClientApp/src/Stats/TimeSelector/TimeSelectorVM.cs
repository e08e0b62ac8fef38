using System;

namespace NLClientApp.Stats.TimeSelector
{
	/// <summary>
	/// The low bits of each value match a TimeSelectorDateType member, e.g. ThisMonth 0x8004 holds
	/// Month 0x04, and the high bits keep each member apart.
	/// </summary>
	[Flags]
	public enum TimeSelectorItemType
	{
		Custom = 0x1001,
		AllYears = 0x2001,
		ThisYear = 0x4002,
		ThisMonth = 0x8004,
		Today = 0x10008,
		Last30Days = 0x20004,
		Last24hours = 0x40008,
		LastHour = 0x80010,
		Now = 0x100020,
		ValueYear = 0x200002,
		ValueMonth = 0x400004,
		ValueDay = 0x800008,
		ValueHour = 0x1000010,
		ValueMin10 = 0x2000020,
		ValueMin1 = 0x4000020,
		/// <summary>
		/// ValueMax has the same value as ValueMin1, so the two are equal and converting this value
		/// to a name can give either one.
		/// </summary>
		ValueMax = 0x4000020,
	}

	/// <summary>
	/// Date granularity bits that the low bits of TimeSelectorItemType use.
	/// </summary>
	[Flags]
	public enum TimeSelectorDateType
	{
		None = 0x01,
		Year = 0x02,
		Month = 0x04,
		Day = 0x08,
		Hour = 0x10,
		Minute = 0x20,
    }
}
