// Stand-in for the Visifire chart library (assembly WPFVisifire.Charts), which can't be had here;
// written from its callers. A chart title; an element of the chart's logical tree, so that its
// Text can be bound against the chart's DataContext.
using System.Windows;

namespace Visifire.Charts
{
    public class Title : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(Title), new PropertyMetadata(null, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = ((Title)d).Parent as Chart;
            if (chart != null)
                chart.InvalidateVisual();
        }
    }
}
