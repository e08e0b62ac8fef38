/*
 * Models one entry in a time-selector list. It combines an item type whose flag bits are tested
 * against date granularities, an optional fixed date, and a selected state that raises
 * PropertyChanged only when it actually changes. An item built without a date is treated as
 * predefined, and its Value reads the current local time on every access.
 */
using System;
using System.ComponentModel;

namespace NLClientApp.Stats.TimeSelector
{
    public class TimeSelectorItem : INotifyPropertyChanged
    {
        private TimeSelectorItemType _itemType;
        private bool _isSelected;
        private DateTime? _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public TimeSelectorItemType ItemType => _itemType;

        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string Name { get; set; }

        public bool IsPredefined => !_value.HasValue;

        /// <summary>
        /// For predefined items each read returns a fresh DateTime.Now, so two reads can differ.
        /// </summary>
        public DateTime Value
        {
            get
            {
                if (!_value.HasValue)
                    return System.DateTime.Now;
                else
                    return _value.Value;
            }
        }

        public bool IsNoneDataType => IsDataType(TimeSelectorDateType.None);

        public bool IsYearDataType => IsDataType(TimeSelectorDateType.Year);

        public bool IsMonthDataType => IsDataType(TimeSelectorDateType.Month);

        public bool IsDayDataType => IsDataType(TimeSelectorDateType.Day);

        public bool IsHourDataType => IsDataType(TimeSelectorDateType.Hour);

        public bool IsMin10DataType => IsDataType(TimeSelectorDateType.Minute);

        public TimeSelectorItem(TimeSelectorItemType itemType, DateTime? value = null)
        {
            _itemType = itemType;
            _value = value;
        }

        public bool IsDataType(TimeSelectorDateType dataType)
        {
            // True only when every bit of dataType is also set in the item type; a dataType with
            // no bits set matches every item.
            return ((int)_itemType & (int)dataType) == (int)dataType;
        }

        /// <summary>
        /// Reads the event once for the null check and again for the call.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
