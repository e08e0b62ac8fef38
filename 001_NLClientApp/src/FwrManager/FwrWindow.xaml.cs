using System.Windows;

namespace NLClientApp.FwrManager
{
    /// <summary>
    /// Lists the pending firewall requests of a FwrManager.
    /// </summary>
    public partial class FwrWindow : Window
    {
        public FwrWindow(FwrManager manager)
        {
            InitializeComponent();
            DataContext = manager;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
