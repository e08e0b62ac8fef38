using System;
using System.Collections.ObjectModel;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Properties;

namespace NLClientApp.Stats.TimeSelector
{
	/// <summary>
	/// The time range picked in a statistics or connection-log view. Items holds the predefined
	/// ranges (Custom, All years, This year ... down to lastPredefined), then the selected value
	/// item and the items one step finer that split the selected range, in time order, so that a
	/// chart bar with index i stands for Items[i + SelectorToChartPosition]. Value items are made
	/// down to valueType; at first the valueType item holding the current time is selected.
	/// </summary>
	public class TimeSelectorVM : ViewModel
	{
		/// <summary>How many years "All years" reaches back, the current one included.</summary>
		public const int AllYearsCount = 10;

		private readonly TimeSelectorItemType _valueType;
		private TimeSelectorItem _selectedItem;
		private DateTime? _startTime;
		private DateTime? _endTime;

		public event EventHandler TimeSelectionChanged;

		public ObservableCollection<TimeSelectorItem> Items { get; } = new ObservableCollection<TimeSelectorItem>();

		/// <summary>The index in Items of the first item that splits the selected range.</summary>
		public int SelectorToChartPosition { get; private set; }

		public TimeSelectorVM()
			: this(TimeSelectorItemType.ValueHour, TimeSelectorItemType.LastHour)
		{
		}

		public TimeSelectorVM(TimeSelectorItemType valueType, TimeSelectorItemType lastPredefined)
		{
			_valueType = valueType;

			TimeSelectorItemType[] predefined =
			{
				TimeSelectorItemType.Custom, TimeSelectorItemType.AllYears, TimeSelectorItemType.ThisYear,
				TimeSelectorItemType.ThisMonth, TimeSelectorItemType.Last30Days, TimeSelectorItemType.Today,
				TimeSelectorItemType.Last24hours, TimeSelectorItemType.LastHour, TimeSelectorItemType.Now
			};
			foreach (var type in predefined)
			{
				if (DateBits(type) <= DateBits(lastPredefined))
					Items.Add(new TimeSelectorItem(type) { Name = GetPredefinedName(type) });
			}

			_selectedItem = CreateValueItem(valueType, Floor(DateTime.Now, valueType));
			_selectedItem.IsSelected = true;
			UpdateDateTime();
			UpdateValueItems();
		}

		/// <summary>
		/// Setting an item re-computes the range, rebuilds the value items and raises
		/// TimeSelectionChanged; null (a list box losing its items) is ignored.
		/// </summary>
		public TimeSelectorItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (value == null || value == _selectedItem)
					return;

				_selectedItem.IsSelected = false;
				_selectedItem = value;
				_selectedItem.IsSelected = true;
				UpdateDateTime();
				UpdateValueItems();
				OnPropertyChanged(nameof(SelectedItem));
				TimeSelectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Start of the range (local time, inclusive).</summary>
		public DateTime? StartTime
		{
			get { return _startTime; }
			set { SetProperty(ref _startTime, value); }
		}

		/// <summary>End of the range (local time, exclusive).</summary>
		public DateTime? EndTime
		{
			get { return _endTime; }
			set { SetProperty(ref _endTime, value); }
		}

		/// <summary>
		/// Re-computes StartTime and EndTime of the selected item from the current time; a Custom
		/// range keeps what was set.
		/// </summary>
		public void UpdateDateTime()
		{
			if (_selectedItem.ItemType == TimeSelectorItemType.Custom)
				return;

			DateTime start, end;
			GetRange(_selectedItem, DateTime.Now, out start, out end);
			StartTime = start;
			EndTime = end;
		}

		public StatsQueryTime GetStatsQueryTime()
		{
			DateTime now = DateTime.Now;
			return new StatsQueryTime { Start = StartTime ?? now, End = EndTime ?? now };
		}

		/// <summary>
		/// Drops the value items other than the selected one and adds the items one step finer
		/// than the selected item that cover its range (none for Custom, or finer than valueType).
		/// </summary>
		private void UpdateValueItems()
		{
			for (int i = Items.Count - 1; i >= 0; i--)
			{
				if (!Items[i].IsPredefined && Items[i] != _selectedItem)
					Items.RemoveAt(i);
			}
			if (!_selectedItem.IsPredefined && Items.IndexOf(_selectedItem) < 0)
				Items.Add(_selectedItem);

			SelectorToChartPosition = Items.Count;

			TimeSelectorItemType childType = GetChildType(_selectedItem.ItemType);
			if (_selectedItem.ItemType == TimeSelectorItemType.Custom || childType == 0 || DateBits(childType) > DateBits(_valueType))
				return;

			for (DateTime t = StartTime.Value; t < EndTime.Value; t = Next(t, childType))
				Items.Add(CreateValueItem(childType, t));
		}

		/// <summary>Only the date-type bits (TimeSelectorDateType) of an item type.</summary>
		private static int DateBits(TimeSelectorItemType type)
		{
			return (int)type & 0x3F;
		}

		private static TimeSelectorItemType GetChildType(TimeSelectorItemType type)
		{
			switch ((TimeSelectorDateType)DateBits(type))
			{
				case TimeSelectorDateType.None: return TimeSelectorItemType.ValueYear;
				case TimeSelectorDateType.Year: return TimeSelectorItemType.ValueMonth;
				case TimeSelectorDateType.Month: return TimeSelectorItemType.ValueDay;
				case TimeSelectorDateType.Day: return TimeSelectorItemType.ValueHour;
				case TimeSelectorDateType.Hour: return TimeSelectorItemType.ValueMin10;
				default: return 0;
			}
		}

		/// <summary>The start of the value item of the given type that holds time.</summary>
		private static DateTime Floor(DateTime time, TimeSelectorItemType type)
		{
			switch (type)
			{
				case TimeSelectorItemType.ValueYear: return new DateTime(time.Year, 1, 1);
				case TimeSelectorItemType.ValueMonth: return new DateTime(time.Year, time.Month, 1);
				case TimeSelectorItemType.ValueDay: return time.Date;
				case TimeSelectorItemType.ValueHour: return time.Date.AddHours(time.Hour);
				case TimeSelectorItemType.ValueMin10: return time.Date.AddHours(time.Hour).AddMinutes(time.Minute / 10 * 10);
				default: return time.Date.AddHours(time.Hour).AddMinutes(time.Minute);
			}
		}

		/// <summary>The start of the value item after the one starting at time.</summary>
		private static DateTime Next(DateTime time, TimeSelectorItemType type)
		{
			switch (type)
			{
				case TimeSelectorItemType.ValueYear: return time.AddYears(1);
				case TimeSelectorItemType.ValueMonth: return time.AddMonths(1);
				case TimeSelectorItemType.ValueDay: return time.AddDays(1);
				case TimeSelectorItemType.ValueHour: return time.AddHours(1);
				case TimeSelectorItemType.ValueMin10: return time.AddMinutes(10);
				default: return time.AddMinutes(1);
			}
		}

		private void GetRange(TimeSelectorItem item, DateTime now, out DateTime start, out DateTime end)
		{
			DateTime today = now.Date;
			switch (item.ItemType)
			{
				case TimeSelectorItemType.AllYears:
					start = new DateTime(now.Year - AllYearsCount + 1, 1, 1);
					end = new DateTime(now.Year + 1, 1, 1);
					break;
				case TimeSelectorItemType.ThisYear:
					start = new DateTime(now.Year, 1, 1);
					end = start.AddYears(1);
					break;
				case TimeSelectorItemType.ThisMonth:
					start = new DateTime(now.Year, now.Month, 1);
					end = start.AddMonths(1);
					break;
				case TimeSelectorItemType.Last30Days:
					start = today.AddDays(-29);
					end = today.AddDays(1);
					break;
				case TimeSelectorItemType.Today:
					start = today;
					end = today.AddDays(1);
					break;
				case TimeSelectorItemType.Last24hours:
					end = Floor(now, TimeSelectorItemType.ValueHour).AddHours(1);
					start = end.AddHours(-24);
					break;
				case TimeSelectorItemType.LastHour:
					end = Floor(now, TimeSelectorItemType.ValueMin10).AddMinutes(10);
					start = end.AddHours(-1);
					break;
				case TimeSelectorItemType.Now:
					start = now.AddMinutes(-10);
					end = now;
					break;
				default:
					start = item.Value;
					end = Next(start, item.ItemType);
					break;
			}
		}

		private static TimeSelectorItem CreateValueItem(TimeSelectorItemType type, DateTime value)
		{
			string name;
			switch (type)
			{
				case TimeSelectorItemType.ValueYear: name = value.ToString("yyyy"); break;
				case TimeSelectorItemType.ValueMonth: name = value.ToString("Y"); break;
				case TimeSelectorItemType.ValueDay: name = value.ToString("d"); break;
				case TimeSelectorItemType.ValueHour: name = value.ToString("g") + " - " + Next(value, type).ToString("t"); break;
				default: name = value.ToString("t") + " - " + Next(value, type).ToString("t"); break;
			}
			return new TimeSelectorItem(type, value) { Name = name };
		}

		private static string GetPredefinedName(TimeSelectorItemType type)
		{
			switch (type)
			{
				case TimeSelectorItemType.Custom: return Strings.StatsTSCustomTime;
				case TimeSelectorItemType.AllYears: return Strings.StatsTSAllYears;
				case TimeSelectorItemType.ThisYear: return Strings.StatsTSThisYear;
				case TimeSelectorItemType.ThisMonth: return Strings.StatsTSThisMonth;
				case TimeSelectorItemType.Last30Days: return Strings.StatsTSLast30Days;
				case TimeSelectorItemType.Today: return Strings.StatsTSToday;
				case TimeSelectorItemType.Last24hours: return Strings.StatsTSLast24H;
				case TimeSelectorItemType.LastHour: return Strings.StatsTSLastHour;
				default: return Strings.StatsTSNow;
			}
		}
	}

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
