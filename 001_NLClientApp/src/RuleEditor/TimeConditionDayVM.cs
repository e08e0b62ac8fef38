/*
 * Binds one weekday checkbox to a time condition's Days list. The constructor reads whether the
 * day is present and takes the current culture's abbreviated day name. Checking adds the day once;
 * unchecking removes every copy of it.
 */
using NLClientApp.Core;
using System;

namespace NLClientApp.RuleEditor
{
	public class TimeConditionDayVM : ViewModel
	{
		bool _isChecked;

		public NetLimiter.Service.TimeCondition Condition { get; protected set; }
		public DayOfWeek Day { get; protected set; }
		public string DayName { get; protected set; }
		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				if (SetProperty(ref _isChecked, value))
				{
					if (this._isChecked)
					{
						if (!Condition.Days.Exists(x => x == Day))
							this.Condition.Days.Add(this.Day);
					}
					else
						this.Condition.Days.RemoveAll(x => x == Day);
				}
			}
		}

		public TimeConditionDayVM(NetLimiter.Service.TimeCondition condition, DayOfWeek day)
		{
			this.Condition = condition;
			this.Day = day;
			this._isChecked = condition.Days.Exists(x => x == day);
			this.DayName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day);
		}
	}
}
