/*
 * Focuses an element when its NeedsToGetFocus attached property becomes true, or later when the
 * element becomes focusable while the flag is set. It also moves focus with the arrow keys: Down
 * and Up shift focus to the next or previous element from the one that raised the key event. Both
 * keys are consumed either way. The property callback works on any UIElement, but tracking
 * focusability and handling keys needs the behaviour attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Behaviors
{
    public class TimeEntryListFocusBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty NeedsToGetFocusProperty =
            DependencyProperty.RegisterAttached(
                "NeedsToGetFocus",
                typeof(bool),
                typeof(TimeEntryListFocusBehavior),
                new FrameworkPropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Runs only when the value changes, so setting true again while it is already true does
        /// not refocus. Focus does nothing on an element that is not yet focusable, and the
        /// FocusableChanged handler covers that case.
        /// </summary>
        public static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement elem)
            {
                if (e.NewValue is bool needsFocus && needsFocus)
                {
                    elem.Focus();
                }
            }
        }

        public static void SetNeedsToGetFocus(UIElement element, bool value)
        {
            element.SetValue(NeedsToGetFocusProperty, value);
        }

        public static bool GetNeedsToGetFocus(UIElement element)
        {
            return (bool)element.GetValue(NeedsToGetFocusProperty);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += associatedObjectOnKeyDown;
            AssociatedObject.FocusableChanged += associatedObjectFocusableChanged;
            // Passes the current Focusable value through the handler, so an element that is
            // already focusable with the flag set gets focus as soon as the behaviour attaches.
            associatedObjectFocusableChanged(
                AssociatedObject,
                new DependencyPropertyChangedEventArgs(UIElement.FocusableProperty, false, AssociatedObject.Focusable));
        }

        private void associatedObjectFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool focusable && focusable)
            {
                UIElement element = sender as UIElement;
                // The flag is read from the associated element itself, where the attached property
                // is set.
                if (element != null && GetNeedsToGetFocus(element))
                {
                    element.Focus();
                }
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= associatedObjectOnKeyDown;
            AssociatedObject.FocusableChanged -= associatedObjectFocusableChanged;
            base.OnDetaching();
        }

        private void associatedObjectOnKeyDown(object sender, KeyEventArgs e)
        {
            FocusNavigationDirection? direction;
            switch (e.Key)
            {
                case Key.Down:
                    direction = FocusNavigationDirection.Next;
                    break;
                case Key.Up:
                    direction = FocusNavigationDirection.Previous;
                    break;
                default:
                    direction = null;
                    break;
            }

            // Up and Down are marked handled even when the source is not a FrameworkElement, so
            // ordinary handlers further up, such as a scrolling container's, don't act on them.
            if (direction.HasValue)
            {
                if (e.OriginalSource is FrameworkElement focusedItem)
                {
                    // ShiftFocus starts from the element that raised the key event, which can be a
                    // child of the associated element.
                    focusedItem.ShiftFocus(direction.Value);
                }

                e.Handled = true;
            }
        }
    }
}
