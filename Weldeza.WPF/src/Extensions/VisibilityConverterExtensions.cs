/*
 * Maps strings and booleans to WPF Visibility values for bindings or code-behind. Null and empty
 * strings count alike. Collapsed variants free the element's layout space, while Hidden variants
 * keep it reserved.
 */
using System.Windows;

namespace Weldeza.WPF.Extensions
{
    static class VisibilityConverterExtensions
    {
        public static Visibility CollapseIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The inverse of CollapseIfNullOrEmpty: a non-empty message such as "Error" collapses, and
        /// a null or empty one is visible.
        /// </summary>
        public static Visibility ShowIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Visible : Visibility.Collapsed;

        public static Visibility HideIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Hidden : Visibility.Visible;

        public static Visibility CollapseIfTrue(this bool condition)
            => condition ? Visibility.Collapsed : Visibility.Visible;

        public static Visibility CollapseIfFalse(this bool condition)
            => !condition ? Visibility.Collapsed : Visibility.Visible;

        public static Visibility HideIfTrue(this bool condition)
            => condition ? Visibility.Hidden : Visibility.Visible;

        public static Visibility HideIfFalse(this bool condition)
            => !condition ? Visibility.Hidden : Visibility.Visible;
    }
}
