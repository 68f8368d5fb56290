using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Provides methods for finding parent or child controls in the application's
    /// visual and logical hierarchies.
    /// </summary>
    public static class ControlFinder
    {
        /// <summary>
        /// Finds a parent element on the visual tree that has the specified type.
        /// </summary>
        public static T FindParent<T>(DependencyObject control) where T : DependencyObject
        {
            // Climbs the visual tree first, then the logical tree when there is no visual parent,
            // and returns the nearest ancestor of type T.
            if (control == null) return null;

            DependencyObject parent = null;
            // VisualTreeHelper works only on Visual and Visual3D, so other objects go straight to
            // the logical tree.
            if (control is Visual || control is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(control);
            }
            if (parent == null) 
            {
                parent = LogicalTreeHelper.GetParent(control);
            }
            if (parent is T)
                return (T)parent;
            if (parent != null)
                return FindParent<T>(parent);
            return null;
        }

        /// <summary>
        /// Finds an ancestor of type T with the given name.
        /// </summary>
        internal static object FindParentByName<T>(DependencyObject control, string name) where T : FrameworkElement
        {
            if (control == null) return null;

            DependencyObject parent = null;
            if (control is Visual || control is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(control);
            }
            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(control);
            }
            // Each T on the way up is checked by name until one matches.
            if (parent is T)
            {
                FrameworkElement parentX = (FrameworkElement)parent;
                if (parentX.Name == name)
                {
                    return (T)parent;
                }
                else
                {
                    return FindParentByName<T>(parent, name);
                }
            }
            if (parent != null)
                return FindParentByName<T>(parent, name);
            return null;
        }

        /// <summary>
        /// Finds a child element of the input control in the visual tree at the first level of the specified type.
        /// </summary>
        public static T FindChild<T>(UIElement control) where T : UIElement
        {
            // Depth-first: each child's whole subtree is searched before its next sibling.
            var count = VisualTreeHelper.GetChildrenCount(control);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(control, i) as UIElement;

                if (child != null)
                {
                    if (child is T)
                        return child as T;

                    T grandchild = FindChild<T>(child);
                    if (grandchild != null)
                        return grandchild;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first T, depth-first, that passes the predicate.
        /// </summary>
        public static T FindChild<T>(UIElement control, Func<T, bool> where) where T : FrameworkElement
        {
            var count = VisualTreeHelper.GetChildrenCount(control);
            for (var i = 0; i < count; i++)
            {
                // Only FrameworkElement children are looked at or descended into.
                var child = VisualTreeHelper.GetChild(control, i) as FrameworkElement;

                if (child != null)
                {
                    if (child is T && where(child as T))
                        return child as T;

                    T grandchild = FindChild<T>(child, where);
                    if (grandchild != null)
                        return grandchild;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for children of the input control at the specified level of the logical tree (breadth-first) of the 
        /// specified type. Visual elements can be descendents of controls in the logical tree.
        /// </summary>
        public static T FindLogicalChild<T>(UIElement control) where T : UIElement
        {
            // Each UIElement child is searched visually in turn until a match is found.
            var children = LogicalTreeHelper.GetChildren(control);
            foreach (var child in children)
            {
                if (child != null)
                {
                    if (child is T)
                        return child as T;

                    if (child is UIElement)
                    {
                        T found = FindChild<T>(child as UIElement);
                        if (found != null)
                            return found;
                    }
                }
            }
            return null;
        }

    }
}
