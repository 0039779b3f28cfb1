/*
 * Moves keyboard focus away from an element in a given direction; the default direction is
 * FocusNavigationDirection.Next, and a null element is ignored.
 */
using System.Windows;
using System.Windows.Input;

namespace Weldeza.WPF.Extensions
{
    public static class FocusExtensions
    {
        public static void ShiftFocus(this FrameworkElement element, FocusNavigationDirection direction = default)
        {
            var traversalRequest = new TraversalRequest(direction);
            element?.MoveFocus(traversalRequest);
        }
    }
}
