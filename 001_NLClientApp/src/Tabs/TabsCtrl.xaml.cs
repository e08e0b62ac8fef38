/*
 * User control whose content and behavior come from its XAML; the code-behind only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using NLClientApp.Core.ViewModels;
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using System.Linq.Expressions;

namespace NLClientApp.Tabs
{
    /// <summary>
    /// Interaction logic for TabsCtrl.xaml
    /// </summary>
    public partial class TabsCtrl : UserControl
    {
        public TabsCtrl()
        {
            InitializeComponent();
        }
    }
}
