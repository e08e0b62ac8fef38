/*
 * Declares a WPF user control for a data value, with three dependency properties that XAML can
 * bind or style: a timeout flag and a background and foreground brush for a high state. The
 * properties are plain wrappers over GetValue and SetValue with no change callbacks, so this
 * code-behind reacts to none of them itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NLClientApp.Activity
{
    /// <summary>
    /// Interaction logic for DataValCtrl.xaml
    /// </summary>
    public partial class DataValCtrl : UserControl
    {
        /// <summary>
        /// The metadata sets no explicit default, so IsTimeout reads false and both brushes read
        /// null until they are set.
        /// </summary>
        public static readonly DependencyProperty IsTimeoutProperty =
           DependencyProperty.Register("IsTimeout", typeof(bool), typeof(DataValCtrl), new PropertyMetadata());
        public bool IsTimeout
        {
            get { return (bool)GetValue(IsTimeoutProperty); }
            set { SetValue(IsTimeoutProperty, value); }
        }


        public static readonly DependencyProperty BackgroundHighProperty =
           DependencyProperty.Register("BackgroundHigh", typeof(Brush), typeof(DataValCtrl), new PropertyMetadata());
        public Brush BackgroundHigh
        {
            get { return (Brush)GetValue(BackgroundHighProperty); }
            set { SetValue(BackgroundHighProperty, value); }
        }


        public static readonly DependencyProperty ForegroundHighProperty =
           DependencyProperty.Register("ForegroundHigh", typeof(Brush), typeof(DataValCtrl), new PropertyMetadata());
        public Brush ForegroundHigh
        {
            get { return (Brush)GetValue(ForegroundHighProperty); }
            set { SetValue(ForegroundHighProperty, value); }
        }


        public DataValCtrl()
        {
            InitializeComponent();
        }
    }
}
