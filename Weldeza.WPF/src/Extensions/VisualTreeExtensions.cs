/*
 * Finds ancestors or descendants of WPF elements and adds or removes adorners. Ancestor searches
 * start at the element's parent, not the element itself, and return null when nothing matches.
 * FindParent follows the visual tree, while FindLogicalAncestorOfType follows the logical Parent
 * chain. ContainsVisualChild builds on the instance-matching FindParent overload.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Weldeza.WPF.Extensions
{
    public static class VisualTreeExtensions
    {
        public static T FindParent<T>(this DependencyObject self)
            where T : class
        {
            if (self == null)
                return default(T);

            var parent = VisualTreeHelper.GetParent(self);

            while (parent != null)
            {
                if (parent is T typedParent)
                    return typedParent;
                parent = VisualTreeHelper.GetParent(parent);
            }

            return default(T);
        }

        public static bool ContainsVisualChild<T>(this DependencyObject parent, T child)
            where T : DependencyObject
            => child.FindParent<DependencyObject>(parent) != null;

        public static T FindParent<T>(this DependencyObject self, T parent)
            where T : class
        {
            if (self == null)
                return default(T);

            var dependencyObject = VisualTreeHelper.GetParent(self);

            while (dependencyObject != null)
            {
                // With T constrained to class, == compares references, so only that exact instance
                // ends the walk.
                if (dependencyObject is T typedParent && typedParent == parent) return typedParent;
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return default(T);
        }

        public static T FindParentOrSelf<T>(this DependencyObject self)
            where T : class
        {
            return self is T ? self as T : self.FindParent<T>();
        }

        public static T FindLogicalAncestorOfType<T>(this FrameworkElement element) where T : class
        {
            if (element == null)
            {
                return default(T);
            }

            // Stops as soon as a Parent is null or not a FrameworkElement, even if a T lies
            // further up.
            while (element.Parent is FrameworkElement frameworkElement)
            {
                if (frameworkElement is T castedParent)
                {
                    return castedParent;
                }

                element = frameworkElement;
            }

            return default(T);
        }

        public static void AddAdorner<TAdorner>(this Visual visual)
            where TAdorner: Adorner
        {
            // Reflection needs TAdorner to have a public constructor that takes the visual as its
            // single argument.
            var adorner = System.Activator.CreateInstance(typeof(TAdorner), new[] { visual }) as TAdorner;
            AdornerLayer.GetAdornerLayer(visual).Add(adorner);
        }

        /// <summary>
        /// Depth-first search of the visual tree below the element for a child of the type, and of
        /// the name when one is given; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string name = null)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A named search matches only FrameworkElements, since Name is read through that
                // cast. Each child is tested before its own children, so a match under an earlier
                // sibling wins over one at a later sibling.
                if (child is T match && (name == null || (child as FrameworkElement)?.Name == name))
                    return match;

                var found = child.FindChild<T>(name);
                if (found != null)
                    return found;
            }

            return null;
        }

        public static void RemoveAdorner<TAdorner>(this Visual visual)
            where TAdorner : Adorner
        {
            var layer = AdornerLayer.GetAdornerLayer(visual);
            if (layer == null || visual is not UIElement element)
                return;

            // ToList copies the matching adorners before any are removed. A null result from
            // GetAdorners means there is nothing to remove.
            layer.GetAdorners(element)?.OfType<TAdorner>().ToList().ForEach(layer.Remove);
        }
    }
}
