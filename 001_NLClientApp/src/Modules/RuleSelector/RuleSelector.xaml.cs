using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLClientApp.Core.ViewModels;
using Locktime.Wpf;

namespace NLClientApp.Modules.RuleSelector
{
    /// <summary>
    /// Interaction logic for RuleSelector.xaml
    /// </summary>
    public partial class RuleSelector : Window
    {
        /// <summary>
        /// Reads the selection from the list control; this is the rule chosen once the dialog
        /// returns true.
        /// </summary>
        public RuleVM SelectedRule => RuleList.ViewModel.SelectedRule;

        public RuleSelector()
        {
            InitializeComponent();
            // No panel host starts the embedded list here, so the window starts and stops it.
            RuleList.OnStarted();
            Closed += (s, e) => RuleList.OnStopped();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Double-clicking a list item confirms like OK; double-clicks elsewhere in the window are
        /// ignored.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (TreeHelper.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject) != null)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
