using System.Windows;

namespace Weldeza.WPF.Extensions
{
    /// <summary>
    /// Maps a string or a flag to a Visibility. Collapse variants free the layout space, Hide
    /// variants keep it reserved.
    /// </summary>
    static class VisibilityConverterExtensions
    {
        public static Visibility CollapseIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The inverse of CollapseIfNullOrEmpty: only null or empty text is shown.
        /// </summary>
        public static Visibility ShowIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Visible : Visibility.Collapsed;

        public static Visibility HideIfNullOrEmpty(this string msg)
            => string.IsNullOrEmpty(msg) ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// The bool helpers are plain static methods, not extensions, so they are called with the
        /// class name.
        /// </summary>
        public static Visibility CollapseIfTrue(bool condition)
            => condition ? Visibility.Collapsed : Visibility.Visible;

        public static Visibility CollapseIfFalse(bool condition)
            => !condition ? Visibility.Collapsed : Visibility.Visible;

        public static Visibility HideIfTrue(bool condition)
            => condition ? Visibility.Hidden : Visibility.Visible;

        public static Visibility HideIfFalse(bool condition)
            => !condition ? Visibility.Hidden : Visibility.Visible;
    }
}
