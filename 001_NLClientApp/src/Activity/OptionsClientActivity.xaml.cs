/*
 * Hosts the activity options page; a null view model is replaced by one built on
 * ActivitySettings.Default.
 */
using System.Windows.Controls;

namespace NLClientApp.Activity
{
    /// <summary>
    /// Interaction logic for OptionsClientActivity.xaml
    /// </summary>
    public partial class OptionsClientActivity : UserControl
    {
        public OptionsClientActivity(OptionsClientActivityVM vm)
        {
            DataContext = vm ?? new OptionsClientActivityVM(null);
            InitializeComponent();
        }
    }
}
