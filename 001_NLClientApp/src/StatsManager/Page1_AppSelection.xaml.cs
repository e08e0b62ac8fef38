/*
 * Modal dialog that lists the StatsAppData items put in appDataList and returns the one the user
 * picks for merging. The list is filled on Loaded, so appDataList must be set before the window is
 * shown. Proceed stays disabled until a row is selected, and it stores the pick in
 * SelectedAppForMerge before closing with DialogResult true.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.StatsManager
{
    /// <summary>
    /// Interaction logic for Page1_AppSelection.xaml
    /// </summary>
    public partial class Page1_AppSelection : Window
    {
        public ObservableCollection<StatsAppData> appDataList { get; set; }
        private StatsAppData _selectedAppForMerge;

        public StatsAppData SelectedAppForMerge
        {
            get { return _selectedAppForMerge; }
        }

        public Page1_AppSelection()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (StatsAppData app in appDataList)
            {
                lvAppList.Items.Add(app);
            }
            BtnProceed.IsEnabled = false;
        }

        private void BtnProceed_Click(object sender, RoutedEventArgs e)
        {
            // Read SelectedAppForMerge only after a true DialogResult; Cancel never assigns it, so
            // it stays null.
            _selectedAppForMerge = lvAppList.SelectedItem as StatsAppData;
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void lvAppList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtnProceed.IsEnabled = (lvAppList.SelectedItems.Count > 0);
        }
    }
}
