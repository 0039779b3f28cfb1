/*
 * Opens the time-entry edit dialog when a list row gets an Enter key press or a left mouse press.
 * OnAttached subscribes both handlers and OnDetaching removes them. Each handler reads the row's
 * DataContext as a TimeEntryByPropertiesGroupViewModel, builds an
 * EditTimeEntryDialogViewModelInput and runs its OpenEditDialog command. The mouse path also reads
 * the attached EditUiElement value of the element that was hit.
 */
using System.Windows;
using System.Windows.Input;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Microsoft.Xaml.Behaviors;

namespace Weldeza.WPF.Behaviors
{
    public class TimeEntryListItemOpenEditViewBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Set on elements inside a row to tell the editor which part was clicked. Untagged
        /// elements read as Other.
        /// </summary>
        public static readonly DependencyProperty EditUiElementProperty =
            DependencyProperty.RegisterAttached(
                "EditUiElement",
                typeof(EditTimeEntryUiElement),
                typeof(TimeEntryListItemOpenEditViewBehavior),
                new PropertyMetadata(EditTimeEntryUiElement.None));

        /// <summary>
        /// The metadata is plain PropertyMetadata, so the value is not inherited: a child inside a
        /// tagged element reads EditTimeEntryUiElement.None unless it is tagged itself.
        /// </summary>
        public static EditTimeEntryUiElement GetEditUiElement(UIElement target) =>
            (EditTimeEntryUiElement)target.GetValue(EditUiElementProperty);

        public static void SetEditUiElement(UIElement target, EditTimeEntryUiElement value) =>
            target.SetValue(EditUiElementProperty, value);

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += onKeyDown;
            AssociatedObject.MouseLeftButtonDown += onMouseDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribing here matters because the element's events would otherwise keep calling
            // this behavior after detach.
            AssociatedObject.KeyDown -= onKeyDown;
            AssociatedObject.MouseLeftButtonDown -= onMouseDown;
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys return early, and e.Handled is never set, so every key event keeps
            // routing.
            if (e.Key != Key.Enter)
                return;

            // Rows bound to any other data type are ignored silently.
            if (!(AssociatedObject.DataContext is TimeEntryByPropertiesGroupViewModel timeEntry))
                return;

            // Enter has no clicked element, so it always passes Other.
            var editTimeEntryInput = new EditTimeEntryDialogViewModelInput(
                timeEntry.TimeEntry,
                timeEntry.TimeEntryIds,
                false,
                EditTimeEntryUiElement.None,
                EditTimeEntryDialogMode.EditExistingTimeEntry,
                true,
                timeEntry.SyncStatus,
                false,
                null);

            timeEntry.OpenEditDialog.Execute(editTimeEntryInput);
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the exact element hit, not the row, so its own EditUiElement value
            // is read.
            if (!(e.OriginalSource is FrameworkElement sourceElement))
                return;

            if (!(AssociatedObject.DataContext is TimeEntryByPropertiesGroupViewModel timeEntry))
                return;

            // For example, a press on an element tagged Information inside a group row toggles the
            // group, while the same press on a single-entry row opens the editor with Information.
            var editUiElement = GetEditUiElement(sourceElement);
            // On a group row, clicking the information part toggles expansion instead of opening
            // the editor.
            if (timeEntry.IsTimeEntryGroup && editUiElement == EditTimeEntryUiElement.Information)
            {
                timeEntry.CollapseExpand.Execute(timeEntry);
                // Returning here means a group toggle never also opens the dialog.
                return;
            }

            var editTimeEntryInput = new EditTimeEntryDialogViewModelInput(
                timeEntry.TimeEntry,
                timeEntry.TimeEntryIds,
                false,
                editUiElement,
                EditTimeEntryDialogMode.EditExistingTimeEntry,
                true,
                timeEntry.SyncStatus,
                false,
                null);

            timeEntry.OpenEditDialog.Execute(editTimeEntryInput);
        }
    }
}
