/*
 * Each property reads and writes straight through to the wrapped TimeCondition, so the view model
 * keeps no copy of its own. Each setter raises PropertyChanged only when the stored value differs,
 * so a binding that writes back an unchanged value triggers nothing.
 */
using System;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Wraps one time condition of a rule for editing. The model keeps its time in UTC; Time
    /// shows and takes local time.
    /// </summary>
    public class TimeConditionVM : ViewModel
    {
        public TimeCondition Model { get; }

        public TimeConditionVM(TimeCondition model)
        {
            // A null model throws here, so every property below can use Model without a check.
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public RuleConditionAction Action
        {
            get { return Model.Action; }
            set
            {
                if (Model.Action != value)
                {
                    Model.Action = value;
                    OnPropertyChanged(nameof(Action));
                }
            }
        }

        public TimeConditionType TimeConditionType
        {
            get { return Model.TimeConditionType; }
            set
            {
                if (Model.TimeConditionType != value)
                {
                    Model.TimeConditionType = value;
                    OnPropertyChanged(nameof(TimeConditionType));
                }
            }
        }

        public DateTime Time
        {
            get { return Model.Time.ToLocalTime(); }
            set
            {
                // The comparison is made on the converted value because the model stores UTC: at
                // UTC+2, a local 14:00 becomes 12:00, which equals a stored 12:00, so nothing is
                // raised.
                var utc = value.ToUniversalTime();
                if (Model.Time != utc)
                {
                    Model.Time = utc;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        public int DayOfMonth
        {
            get { return Model.DayOfMonth; }
            set
            {
                if (Model.DayOfMonth != value)
                {
                    Model.DayOfMonth = value;
                    OnPropertyChanged(nameof(DayOfMonth));
                }
            }
        }
    }
}
