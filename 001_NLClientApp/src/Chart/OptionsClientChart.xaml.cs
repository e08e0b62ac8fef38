/*
 * Code-behind for the client chart options page: it loads its XAML and binds it to a new
 * OptionsClientChartVM.
 */
using System.Windows.Controls;

namespace NLClientApp.Chart
{
    /// <summary>
    /// Interaction logic for OptionsClientChart.xaml
    /// </summary>
    public partial class OptionsClientChart : UserControl
    {
        public OptionsClientChart()
        {
            InitializeComponent();
            this.DataContext = new OptionsClientChartVM();
        }
    }
}
