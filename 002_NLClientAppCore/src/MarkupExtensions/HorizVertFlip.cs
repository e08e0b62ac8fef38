/*
 * Defines an attached Flip property that, when set to true on a Grid through SetFlip, listens for
 * size changes and lays out the grid's first two children side by side when it is wider than tall,
 * or stacked when it is not. Each switch replaces the grid's row or column definitions with two
 * equal star-sized ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class HorizVertFlip : Panel
    {
        public static readonly DependencyProperty FlipProperty =
            DependencyProperty.RegisterAttached(
                "Flip",
                typeof(bool),
                typeof(Grid),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static bool GetFlip(UIElement target) =>
            (bool)target.GetValue(FlipProperty);

        /// <summary>
        /// Only this method wires the SizeChanged handler, so SetValue or a binding on FlipProperty
        /// changes the value without flipping. Each true call adds a subscription and each false
        /// call removes one.
        /// </summary>
        public static void SetFlip(UIElement target, bool value)
        {
            if (target is Grid g)
            {
                if (value)
                    g.SizeChanged += Grid_SizeChanged;
                else
                    g.SizeChanged -= Grid_SizeChanged;
            }
            target.SetValue(FlipProperty, value);
        }

        private static void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is Grid cur)
            {
                // Zero sizes are skipped, so a collapsed grid keeps its layout and no division by
                // zero happens.
                if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
                {
                    // A 300×200 grid gives 1.5 and goes horizontal; a 200×200 grid gives exactly 1
                    // and goes vertical.
                    if (e.NewSize.Width / e.NewSize.Height > 1)
                    {
                        SetHorizontal(cur);
                    }
                    else
                        SetVertical(cur);
                }
            }
        }

        private static void SetVertical(Grid grid)
        {
            // Existing rows mean the grid is already vertical, so repeated size changes do not add
            // more rows.
            if (grid.RowDefinitions.Count > 0)
                return;

            // The columns are cleared so that SetHorizontal later finds none and rebuilds them.
            grid.ColumnDefinitions.Clear();

            // Two 50* rows split the height evenly.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });

            // Only the first two children are placed. With fewer than two children, only the
            // definitions change.
            if (grid.Children.Count > 1)
            {
                var ch1 = grid.Children[0];
                ch1.SetValue(Grid.ColumnProperty, 0);
                ch1.SetValue(Grid.RowProperty, 0);

                var ch2 = grid.Children[1];
                ch2.SetValue(Grid.ColumnProperty, 0);
                ch2.SetValue(Grid.RowProperty, 1);
            }
        }

        private static void SetHorizontal(Grid grid)
        {
            if (grid.ColumnDefinitions.Count > 0)
                return;

            grid.RowDefinitions.Clear();

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });

            if (grid.Children.Count > 1)
            {
                var ch1 = grid.Children[0];
                ch1.SetValue(Grid.RowProperty, 0);
                ch1.SetValue(Grid.ColumnProperty, 0);
                
                var ch2 = grid.Children[1];
                ch2.SetValue(Grid.RowProperty, 0);
                ch2.SetValue(Grid.ColumnProperty, 1);
            }
        }
    }
}
