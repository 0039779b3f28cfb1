/*
 * Lets the Delete key remove a grouped time entry from a list item. While attached, the behavior
 * listens to its element's KeyDown, and on Delete, when the data context is a group view model, it
 * moves focus onward and then runs that group's removal command.
 */
using System.Windows;
using System.Windows.Input;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.WPF.Extensions;
using Microsoft.Xaml.Behaviors;
using Key = System.Windows.Input.Key;

namespace Weldeza.WPF.Behaviors
{
    public class TimeEntryListItemKeyboardDeleteBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += onKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= onKeyDown;
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            if (!(AssociatedObject.DataContext is TimeEntryByPropertiesGroupViewModel timeEntry))
                return;

            // Focus shifts to the next element before the command runs, so it is not left on the
            // item being removed.
            if (sender is FrameworkElement associatedElement)
                associatedElement.ShiftFocus(FocusNavigationDirection.Next);

            timeEntry.RemoveTimeEntryByKeyboardShortcut.Execute(timeEntry);
        }
    }
}
