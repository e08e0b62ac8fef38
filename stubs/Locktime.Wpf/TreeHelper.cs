// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Walks the WPF visual tree up and down.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Locktime.Wpf
{
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest element of type T, starting with the element itself and going up the
        /// visual tree (a content element such as a Run goes up through its logical parent).
        /// Null when there is none.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = GetVisualParent(current);
            }
            return null;
        }

        /// <summary>
        /// Like FindVisualParent, but where the visual tree ends (the root of a popup, for
        /// example) the walk goes on through the logical parent, so the Popup hosting a control is
        /// found.
        /// </summary>
        public static T FindVisualParentEx<T>(this DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = GetVisualParent(current) ?? LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The first element of type T below the parent, depth first in visual order; with
        /// includeSelf the parent itself is tested first. Null when there is none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, bool includeSelf) where T : DependencyObject
        {
            if (parent == null)
                return null;
            if (includeSelf && parent is T self)
                return self;
            if (!(parent is Visual) && !(parent is Visual3D))
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var found = FindVisualChild<T>(VisualTreeHelper.GetChild(parent, i), true);
                if (found != null)
                    return found;
            }
            return null;
        }

        static DependencyObject GetVisualParent(DependencyObject obj)
        {
            if (obj is Visual || obj is Visual3D)
                return VisualTreeHelper.GetParent(obj);
            return LogicalTreeHelper.GetParent(obj);
        }
    }
}
