/*
 * Edits a time condition in a dialog. The window wraps a TimeConditionEditorVM, which works on the
 * given TimeConditionVM or on one built around a new TimeCondition, and Save closes it with
 * DialogResult true. The view model offers the action and type choices, seven weekday items
 * starting at the culture's first day of week, and days of month 1 to 31. Whenever the type
 * changes it raises ShowDays, ShowDate and ShowDayOfMonth, which switch between the days, date and
 * day-of-month sections.
 */
using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NLClientApp.RuleEditor
{
    /// <summary>
    /// Interaction logic for TimeConditionEditor.xaml
    /// </summary>
    public partial class TimeConditionEditor : Window
    {
        public TimeConditionEditorVM ViewModel
        {
            get => DataContext as TimeConditionEditorVM;
            set => DataContext = value;
        }

        public TimeConditionEditor(NLClientApp.Core.ViewModels.TimeConditionVM condition = null)
        {
            InitializeComponent();
            ViewModel = new TimeConditionEditorVM(condition);
        }



        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The view model writes changes into Condition as they are made, so DialogResult true
            // only tells the caller to keep them.
            DialogResult = true;
            Close();
        }
    }

    public class TimeConditionEditorVM : Core.ViewModel
    {
        public Core.ViewModels.TimeConditionVM Condition { get; }

        public List<RuleConditionAction> Actions { get; }
        public List<TimeConditionType> TimeConditionTypes { get; }

        public List<TimeConditionDayVM> Days { get; }
        public List<int> DaysOfMonth { get; }

        public TimeConditionType TimeConditionType
        {
            get => Condition.TimeConditionType;
            set
            {
                // The Show* flags are derived from the type, so each change raises all three along
                // with the type itself.
                if (Condition.TimeConditionType != value)
                {
                    Condition.TimeConditionType = value;
                    OnPropertyChanged(nameof(TimeConditionType));                    
                    OnPropertyChanged(nameof(ShowDays));
                    OnPropertyChanged(nameof(ShowDate));
                    OnPropertyChanged(nameof(ShowDayOfMonth));
                }
            }
        }


        public bool ShowDays => TimeConditionType == TimeConditionType.Days;
        public bool ShowDate => TimeConditionType == TimeConditionType.Date;
        public bool ShowDayOfMonth => TimeConditionType == TimeConditionType.DayOfMonth;


        public TimeConditionEditorVM(NLClientApp.Core.ViewModels.TimeConditionVM condition = null)
        {
            // Without a condition, the editor works on a new one, reachable afterwards through
            // Condition.
            this.Condition = condition ?? new Core.ViewModels.TimeConditionVM(new TimeCondition());
            this.Actions = Enum.GetValues(typeof(RuleConditionAction)).Cast<RuleConditionAction>().ToList();
            this.TimeConditionTypes = Enum.GetValues(typeof(TimeConditionType)).Cast<TimeConditionType>().ToList();
            this.Days = CreateDays(this.Condition.Model);
            this.DaysOfMonth = Enumerable.Range(1, 31).ToList();
        }

        public static List<TimeConditionDayVM> CreateDays(TimeCondition model)
        {
            var daysVmList = new List<TimeConditionDayVM>();
            // Starts at the culture's first day of week and wraps with modulo 7. With Monday (1)
            // first, the order is Monday through Saturday, then Sunday (7 % 7 = 0).
            int day = (int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            for (int i = 0; i < 7; i++)
            {
                var d = (DayOfWeek)(day++ % 7);
                daysVmList.Add(new TimeConditionDayVM(model, d));
            }
            return daysVmList;
        }
    }
}
