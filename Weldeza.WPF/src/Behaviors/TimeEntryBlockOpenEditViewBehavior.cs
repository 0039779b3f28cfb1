/*
 * Opens the edit dialog for a time entry block when the left button is pressed and then released
 * on it. The press is marked handled and remembered in mouseDown. The matching release finds the
 * element that was actually clicked and reads its EditUiElement attached value. It then starts the
 * view model's OpenEditDialog command with that value, so the dialog can tell which part of the
 * block was clicked. Presses on a resize thumb are ignored.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.ViewModels;

namespace Weldeza.WPF.Behaviors
{
    public class TimeEntryBlockOpenEditViewBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Set on elements inside the block to mark which part was clicked. Elements without it
        /// give None.
        /// </summary>
        public static readonly DependencyProperty EditUiElementProperty
            = DependencyProperty.RegisterAttached(
                "EditUiElement",
                typeof(EditTimeEntryUiElement),
                typeof(TimeEntryBlockOpenEditViewBehavior),
                new PropertyMetadata(EditTimeEntryUiElement.None));

        public static EditTimeEntryUiElement GetEditUiElement(UIElement target)
        {
            return (EditTimeEntryUiElement)target.GetValue(EditUiElementProperty);
        }

        public static void SetEditUiElement(UIElement target, EditTimeEntryUiElement value)
        {
            target.SetValue(EditUiElementProperty, value);
        }

        private bool mouseDown;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += onMouseUp;
            AssociatedObject.PreviewMouseLeftButtonDown += onMouseDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonUp -= onMouseUp;
            AssociatedObject.PreviewMouseLeftButtonDown -= onMouseDown;
            base.OnDetaching();
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isResizeThumb(e))
            {
                return;
            }

            // Handling the preview press also marks the bubbling MouseLeftButtonDown as handled
            // for the rest of its route.
            e.Handled = true;
            mouseDown = true;
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no press seen on this element, such as one from a press that began
            // elsewhere, is ignored.
            if (!mouseDown)
            {
                return;
            }

            mouseDown = false;

            object originalSource = e.OriginalSource;

            // For some reason sometimes we get an OriginalSource of type Run.
            if (originalSource is Run run)
            {
                originalSource = run.Parent;
            }

            // GetEditUiElement needs a UIElement, so a source that is still not a FrameworkElement
            // after the Run step ends the click here.
            if (!(originalSource is FrameworkElement senderElement))
            {
                return;
            }

            // The associated element's DataContext must be a TimeEntryBlockViewModel, otherwise
            // nothing opens.
            if (!(AssociatedObject.DataContext is TimeEntryBlockViewModel viewModel))
            {
                return;
            }

            var uiElement = GetEditUiElement(senderElement);

            // The input targets this one entry, through its TimeEntry and a one-element id array,
            // in the mode for editing an existing entry.
            var parameter = new EditTimeEntryDialogViewModelInput(
                viewModel.TimeEntry,
                new[] { viewModel.TimeEntryId },
                false,
                uiElement,
                EditTimeEntryDialogMode.EditExistingTimeEntry,
                true);

            // The command is started through ExecuteIfNotExecuting and a Subscribe with no
            // handlers, so its results are not used here.
            viewModel.OpenEditDialog
                .ExecuteIfNotExecuting(parameter)
                .Subscribe();

            e.Handled = true;
        }

        private static bool isResizeThumb(MouseButtonEventArgs args)
            => args.OriginalSource is Rectangle { TemplatedParent: Thumb };
    }
}
