// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A busy indicator for a page: an indeterminate progress bar, shown only while spinning.
using System.Windows;
using System.Windows.Controls;

namespace Locktime.Wpf.Controls
{
    public class PageSpinner : ProgressBar
    {
        public PageSpinner()
        {
            IsIndeterminate = false;
            Visibility = Visibility.Collapsed;
        }

        public bool IsSpinning
        {
            get { return IsIndeterminate; }
            set
            {
                IsIndeterminate = value;
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
