/*
 * Moves a time entry block vertically when it is dragged with the left mouse button, and saves the
 * new start time on release. A press records the pointer's Y on the enclosing DragCanvas and the
 * block's vertical offset, then captures the mouse. Later moves beyond a threshold dim the block,
 * raise it above its siblings and pass the new offset to the view model. On release, the block's
 * look is restored, and the change is saved only if a drag actually happened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Behaviors
{
    public class TimeEntryBlockDragBehavior : Behavior<TimeEntryBlockListItem>
    {
        /// <summary>
        /// Set only between an accepted press and the next release. Moves are ignored while it is
        /// null.
        /// </summary>
        private double? originY;
        private double originVerticalOffset;
        private DragCanvas dragCanvas;
        private ContentPresenter contentPresenter;

        /// <summary>
        /// Pointer travel, in either direction from the origin, that must be exceeded before a
        /// press turns into a drag.
        /// </summary>
        private const int dragThreshold = 10;
        private const int dragZIndex = 99;
        private const double dragOpacity = 0.5;

        private Weldeza.Core.Desktop.UI.CalendarUI.TimeEntryBlockViewModel viewModel => AssociatedObject!.ViewModel;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The left-button press runs before PreviewMouseDown's own handlers, and the open-edit
            // behaviour attached after this one marks it handled.
            AssociatedObject!.PreviewMouseLeftButtonDown += onMouseDown;
            AssociatedObject!.PreviewMouseMove += onMouseMove;
            AssociatedObject!.PreviewMouseUp += onMouseUp;
        }

        protected override void OnDetaching()
        {
            AssociatedObject!.PreviewMouseLeftButtonDown -= onMouseDown;
            AssociatedObject!.PreviewMouseMove -= onMouseMove;
            AssociatedObject!.PreviewMouseUp -= onMouseUp;
            base.OnDetaching();
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on a resize thumb's rectangle are left to the resize handling.
            if (isResizeThumb(e))
            {
                return;
            }

            // Running entries and entries that span several days cannot be moved.
            if (viewModel.IsRunning || !viewModel.IsSingleDayTimeEntry)
            {
                return;
            }

            var element = (UIElement)sender;

            if (dragCanvas == null)
            {
                dragCanvas = element.FindParent<DragCanvas>();
            }

            originY = e.GetPosition(dragCanvas).Y;
            originVerticalOffset = viewModel.VerticalOffset;

            // Capture keeps move and release events coming to this element even after the pointer
            // leaves it.
            element.CaptureMouse();
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (!originY.HasValue || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var element = (UIElement)sender;

            if (dragCanvas == null)
            {
                dragCanvas = element.FindParent<DragCanvas>();
            }

            var currentY = e.GetPosition(dragCanvas).Y;
            var deltaY = currentY - originY.Value;

            // With originY at 100, a pointer at 108 is still inside the threshold. At 115, deltaY
            // is 15 and the block moves to originVerticalOffset + 15.
            if (Math.Abs(deltaY) <= dragThreshold)
            {
                return;
            }

            element.Opacity = dragOpacity;

            if (contentPresenter == null)
            {
                contentPresenter = element.FindParent<ContentPresenter>();
            }

            // The Z-index is set on the enclosing ContentPresenter so the dragged block draws
            // above its siblings. It is reset to 0 on release.
            Panel.SetZIndex(contentPresenter, dragZIndex);

            viewModel.IsDragged = true;
            viewModel.DragMove(originVerticalOffset + deltaY);
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;

            element.ReleaseMouseCapture();
            originY = null;

            if (!viewModel.IsDragged)
            {
                return;
            }

            // Marking the preview release handled makes WPF raise the bubbling MouseUp already
            // handled. Ordinary release handlers, such as ones that treat a release as a click,
            // then don't run after a drag.
            e.Handled = true;
            element.Opacity = 1;

            if (contentPresenter == null)
            {
                contentPresenter = element.FindParent<ContentPresenter>();
            }

            Panel.SetZIndex(contentPresenter, 0);
            viewModel.IsDragged = false;
            // The saved change is reported with StartTime as the changed element.
            viewModel.SaveDurationChange(Weldeza.Core.Analytics.TimeEntryChangeElement.StartTime);
        }

        private static bool isResizeThumb(MouseButtonEventArgs args)
            => args.OriginalSource is Rectangle { TemplatedParent: Thumb };
    }
}
