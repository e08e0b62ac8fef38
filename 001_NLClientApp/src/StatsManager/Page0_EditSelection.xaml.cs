/*
 * Dialog for choosing one of the SMType operations. The constructor checks the radio button that
 * matches the given type. The Next button reads the checked button back into SelectedType and
 * closes the dialog with a true result.
 */
using System.Windows;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// Interaction logic for Page0_EditSelection.xaml
    /// </summary>
    public partial class Page0_EditSelection : Window
    {
        private SMType _selectedSMType;

        public SMType SelectedType
        {
            get { return _selectedSMType; }
        }

        public Page0_EditSelection(SMType type = SMType.Compact)
        {
            _selectedSMType = type;

            InitializeComponent();

            // Any value other than these three checks none of the buttons here.
            switch (_selectedSMType)
            {
                case SMType.Compact:
                    RdbCompact.IsChecked = true;
                    break;
                case SMType.Delete:
                    RdbDelete.IsChecked = true;
                    break;
                case SMType.Merge:
                    RdbMerge.IsChecked = true;
                    break;
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Merge is tested first, then Delete, then Compact; if no button is checked the result
            // is Unknown.
            if (RdbMerge.IsChecked == true)
                _selectedSMType = SMType.Merge;
            else if (RdbDelete.IsChecked == true)
                _selectedSMType = SMType.Delete;
            else if (RdbCompact.IsChecked == true)
                _selectedSMType = SMType.Compact;
            else _selectedSMType = SMType.Unknown;

            // Setting DialogResult closes the window and makes ShowDialog return true, so callers
            // read SelectedType afterwards.
            DialogResult = true;
        }
    }
}
