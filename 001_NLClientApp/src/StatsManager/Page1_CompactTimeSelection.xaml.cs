/*
 * Modal dialog that collects a compaction interval and an optional date range, checks them, and
 * exposes the result through IntervalLength, StartDate and EndDate once DialogResult is true.
 * Keystroke filtering keeps non-digit text out of the interval box, and the Start button validates
 * everything before any field is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// Interaction logic for Page1_CompactTimeSelection.xaml
    /// </summary>
    public partial class Page1_CompactTimeSelection : Window
    {
        private uint _intLen;
        private DateTime _startDate;
        private DateTime _endDate;

        public uint IntervalLength
        {
            get { return _intLen; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }

        public Page1_CompactTimeSelection()
        {
            InitializeComponent();
        }

        private void TxtBoxCompactInterval_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            uint test;
            // Each typed chunk must parse as an unsigned number, so a digit such as "7" passes
            // while letters, signs and spaces are swallowed.
            if(!UInt32.TryParse(e.Text, out test))
            {
                e.Handled = true;
            }
        }

        private void BtnStartCompact_Click(object sender, RoutedEventArgs e)
        {
            DateTime startDate;
            DateTime endDate;

            if (ChkTimeRange.IsChecked.GetValueOrDefault())
            {
                if (!DpStart.SelectedDate.HasValue || !DpEnd.SelectedDate.HasValue)
                {
                    MessageBox.Show("Please, select Start and End days between which should be the database compacted.");
                    return;
                }

                // CompareTo returns 0 or more when the start is the same day as the end or later,
                // so equal dates are rejected as well as reversed ones.
                if (0 <= DpStart.SelectedDate.Value.CompareTo(DpEnd.SelectedDate.Value))
                {
                    MessageBox.Show("Start date must be older than End date.");
                    return;
                }
                startDate = DpStart.SelectedDate.Value;
                endDate = DpEnd.SelectedDate.Value;
            }
            else
            {
                // With no range chosen, the span runs from a fixed early date up to the current
                // moment.
                startDate = new DateTime(2000, 1, 1);
                endDate = DateTime.Now;
            }

            if (TxtBoxCompactInterval.Text.Length == 0)
            {
                MessageBox.Show("Please, enter compact interval length (from 1 to 15 minutes).");
                return;
            }

            uint intUINTValue;
            if (UInt32.TryParse(TxtBoxCompactInterval.Text, out intUINTValue) == true)
            {
                // Only 1 through 15 inclusive is accepted; both 0 and 16 stop here.
                if (intUINTValue < 1 || intUINTValue > 15)
                {
                    MessageBox.Show("Interval length must not be longer than 15 minutes.");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Invalid interval length.");
                return;
            }

            // The entered minutes are stored as seconds, so 5 becomes 300. Fields are written only
            // after every check passes, so a failed attempt leaves the earlier values in place.
            _intLen = intUINTValue * 60;
            _startDate = startDate;
            _endDate = endDate;
            this.DialogResult = true;
        }
    }
}
