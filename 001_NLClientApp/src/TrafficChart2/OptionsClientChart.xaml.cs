/*
 * Options page control for chart settings; after loading its XAML it binds to a new
 * OptionsClientChartVM, so each instance gets its own view model over the shared
 * ChartSettings.Default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.TrafficChart2
{
    /// <summary>
    /// Interaction logic for OptionsClientChart.xaml
    /// </summary>
    public partial class OptionsClientChart : UserControl
    {
        public OptionsClientChart()
        {
            InitializeComponent();
            DataContext = new OptionsClientChartVM();

        }
    }
}
