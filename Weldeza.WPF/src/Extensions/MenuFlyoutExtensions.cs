/*
 * Opens a ModernWpf MenuFlyout at the mouse pointer by calling its non-public Show method through
 * reflection.
 */
using ModernWpf.Controls;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Extensions
{
    public static class MenuFlyoutExtensions
    {
        /// <summary>
        /// The reflection lookup runs once, on first use, and is then shared by every call.
        /// </summary>
        private static readonly Lazy<MethodInfo> showMethod = new Lazy<MethodInfo>(()
            => typeof(MenuFlyout).GetMethod("Show", BindingFlags.Instance | BindingFlags.NonPublic));

        public static void Show(this MenuFlyout menuFlyout, FrameworkElement targetElement)
        {
            // Passes the target element and PlacementMode.MousePoint as the two arguments.
            showMethod.Value.Invoke(menuFlyout, new object[] { targetElement, PlacementMode.MousePoint });
        }
    }
}
