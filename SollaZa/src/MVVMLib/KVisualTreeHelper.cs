/*
 * Finds the first descendant or the nearest ancestor of a given type by walking the WPF visual
 * tree with VisualTreeHelper.
 */
using System.Windows;
using System.Windows.Media;

namespace SollaZa.MVVMLib
{
    public static class KVisualTreeHelper
    {
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // Depth-first: child 0's whole subtree is searched before child 1 is looked at, so
                // a deep match under child 0 beats a direct match at child 1.
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        public static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                // The start node is tested before its parents, so an element already of type T
                // returns itself; null comes back once the walk passes the root.
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
    }
}
