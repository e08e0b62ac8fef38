/*
 * A generic selector view model in which the type argument chooses which fixed item set the
 * constructor builds and how selection behaves. No value of type T is ever stored. Day-of-week,
 * hour, network and sub-view types get items, and any other T leaves Items empty. Setting
 * SelectedItem toggles the chosen item for the multi-select kinds, or makes it the only selected
 * item for the sub-view kind; in both cases PropertyChanged and then SelectionChanged are raised.
 * Items send their own change notifications, so SetNameForItem renames show up in bound views.
 */
using NLClientApp.Core.MarkupExtensions;
using System;
using System.ComponentModel;
using System.Text;

namespace NLClientApp.Stats
{
    public class WrapSelectorItem<T>  : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Identifies the item within its selector: 0 to 6 for days, 0 to 23 for hours, 0 to 2 for
        /// networks and 0 to 4 for sub-views. SetNameForItem and sub-view selection match on it.
        /// </summary>
        public int Value { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                // String inequality compares content, so assigning an equal string raises no
                // event.
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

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

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public class WrapSelectorVM<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public System.Collections.ObjectModel.ObservableCollection<WrapSelectorItem<T>> Items => _items;

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Falls back to "no_name" for a value outside the seven DayOfWeek members.
        /// </summary>
        private string GetDayOfWeekName(DayOfWeek dow)
        {
            var name = "no_name";
            switch (dow)
            {
                case DayOfWeek.Monday:
                    name = LangExtension.GetString("DayOfWeekMonday");
                    break;
                case DayOfWeek.Tuesday:
                    name = LangExtension.GetString("DayOfWeekTuesday");
                    break;
                case DayOfWeek.Wednesday:
                    name = LangExtension.GetString("DayOfWeekWednesday");
                    break;
                case DayOfWeek.Thursday:
                    name = LangExtension.GetString("DayOfWeekThursday");
                    break;
                case DayOfWeek.Friday:
                    name = LangExtension.GetString("DayOfWeekFriday");
                    break;
                case DayOfWeek.Saturday:
                    name = LangExtension.GetString("DayOfWeekSaturday");
                    break;
                case DayOfWeek.Sunday:
                    name = LangExtension.GetString("DayOfWeekSunday");
                    break;
            }
            return name;
        }

        private System.Collections.ObjectModel.ObservableCollection<WrapSelectorItem<T>> _items = new System.Collections.ObjectModel.ObservableCollection<WrapSelectorItem<T>>();

        public WrapSelectorVM(int defaultItem = 0)
        {
            if (typeof(T) == typeof(DaysOfWeekSelectorType))
            {
                // DayOfWeek numbers Sunday as 0, so the list starts with Sunday and each Value
                // equals its DayOfWeek number.
                for (int i = 0; i < 7; i++)
                {
                    var d = (DayOfWeek)i;
                    // Every day and every hour starts selected; defaultItem has no effect on these
                    // kinds.
                    _items.Add(new WrapSelectorItem<T>() { Name = GetDayOfWeekName(d), Value = i, IsSelected = true });
                }
            }
            else if (typeof(T) == typeof(HoursOfDaySelectorType))
            {
                for (int i = 0; i < 24; i++)
                {
                    _items.Add(new WrapSelectorItem<T>() { Name = i.ToString(), Value = i, IsSelected = true });
                }
            }
            else if (typeof(T) == typeof(NetSelectorType))
            {
                // Only the item whose Value equals defaultItem starts selected, so 0 selects
                // Internet and a value outside 0 to 2 selects none.
                _items.Add(new WrapSelectorItem<T>() { Name = LangExtension.GetString("StatsNetSelInternet"), Value = 0, IsSelected = defaultItem == 0 });
                _items.Add(new WrapSelectorItem<T>() { Name = LangExtension.GetString("StatsNetSelLocal"), Value = 1, IsSelected = defaultItem == 1 });
                _items.Add(new WrapSelectorItem<T>() { Name = LangExtension.GetString("StatsNetSelLoopback"), Value = 2, IsSelected = defaultItem == 2 });
            }
            else if (typeof(T) == typeof(StatsSubViewType))
            {
                // These names are fixed strings and are not looked up through LangExtension.
                _items.Add(new WrapSelectorItem<T>() { Name = "Apps", Value = 0, IsSelected = defaultItem == 0 });
                _items.Add(new WrapSelectorItem<T>() { Name = "Ips", Value = 1, IsSelected = defaultItem == 1 });
                _items.Add(new WrapSelectorItem<T>() { Name = "Ports", Value = 2, IsSelected = defaultItem == 2 });
                _items.Add(new WrapSelectorItem<T>() { Name = "Users", Value = 3, IsSelected = defaultItem == 3 });
                _items.Add(new WrapSelectorItem<T>() { Name = "Countries", Value = 4, IsSelected = defaultItem == 4 });
            }
        }

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Updated only by the sub-view branch. For the toggle kinds it stays null, so assigning
        /// the same item again toggles it once more and raises both events again.
        /// </summary>
        WrapSelectorItem<T> _selectedItem = null;

        public WrapSelectorItem<T> SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // A null assignment is ignored. For the sub-view kind, reassigning the current
                // item does nothing.
                if (_selectedItem != value && value != null)
                {
                    if (typeof(T) == typeof(NetSelectorType) || typeof(T) == typeof(DaysOfWeekSelectorType) || typeof(T) == typeof(HoursOfDaySelectorType))
                    {
                        // value is never null here: the check above skips a null assignment.
                        value.IsSelected = !value.IsSelected;
                    }
                    else if (typeof(T) == typeof(StatsSubViewType))
                    {
                        _selectedItem = value;
                        // Leaves selected only the items whose Value matches; picking Ports (2)
                        // clears Apps, Ips, Users and Countries.
                        foreach(var item in _items)
                        {
                            if (value.Value != item.Value)
                                item.IsSelected = false;
                            else
                                item.IsSelected = true;
                        }
                    }


                    // Raised after the item flags are updated, so handlers see the new state. For
                    // a T of none of these kinds, only these events fire.
                    OnPropertyChanged("SelectedItem");
                    if (this.SelectionChanged != null)
                        this.SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Renames every item with the given Value; if no item matches, nothing changes.
        /// </summary>
        public void SetNameForItem(int val, string name)
        {
            foreach (var i in this.Items)
            {
                if(i.Value == val)
                {
                    i.Name = name;
                }
            }
        }
    }
}
