/*
 * Searches the WPF visual tree below an element for descendants of a given type, depth first,
 * checking each child before its own descendants. A matching child is still searched further.
 * FindVisualChildren yields matches lazily, while FindVisualChild and FindFirstVisualChild both
 * return the first match in that order, or null.
 */
using System.Windows;
using System.Windows.Media;

namespace IxviVelStudio2
{
    static class MyVisualTreeHelper
    {
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
            where T : DependencyObject
        {
            // A null parent yields an empty sequence rather than throwing.
            if (parent == null) yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    yield return typedChild;
                }
                foreach (T grandChild in FindVisualChildren<T>(child))
                {
                    yield return grandChild;
                }
            }
        }

        public static TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            return FindVisualChildren<TChildItem>(obj).FirstOrDefault();
        }

        public static T FindFirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                if (child is T matchingChild)
                {
                    return matchingChild;
                }
                
                // Descends into a non-matching child before moving to its next sibling, so the
                // result is the same element FindVisualChild would return.
                var found = FindFirstVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
