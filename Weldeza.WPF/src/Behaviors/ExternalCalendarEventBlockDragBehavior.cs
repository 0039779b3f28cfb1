/*
 * Lets the user drag an external calendar event block with the left mouse button, carrying its
 * view model as the drag data and showing a floating adorner. A mouse move with the button held
 * creates the adorner, runs the blocking drag-and-drop loop and then removes the adorner. During
 * the loop, each feedback event moves the adorner to follow the cursor.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using PInvoke;
using Microsoft.Xaml.Behaviors;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Views;

namespace Weldeza.WPF.Behaviors
{
    public class ExternalCalendarEventBlockDragBehavior : Behavior<ExternalCalendarEventBlockListItem>
    {
        private DragExternalCalendarEventAdorner dragAdorner;
        private AdornerLayer adornerLayer;
        private ExternalCalendarEventBlockViewModel viewModel => AssociatedObject!.ViewModel;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject!.PreviewMouseMove += onMouseMove;
            AssociatedObject!.PreviewGiveFeedback += onGiveFeedback;
        }

        protected override void OnDetaching()
        {
            AssociatedObject!.PreviewMouseMove -= onMouseMove;
            AssociatedObject!.PreviewGiveFeedback -= onGiveFeedback;
            base.OnDetaching();
        }

        private void onGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var newPos = getPosition(element);
            // Feedback events arise only inside DoDragDrop, after onMouseMove has created
            // dragAdorner.
            dragAdorner!.Arrange(new Rect(newPos, dragAdorner.DesiredSize));
        }

        private Point getPosition(FrameworkElement element)
        {
            // The cursor position is read in screen coordinates and shifted by the adorner's
            // CenterOffset. PointFromScreen then converts it into the element's own coordinates
            // for Arrange.
            POINT cursorPosition = User32.GetCursorPos();
            var newPos = calculateNewRelativePosition(cursorPosition);
            return element!.PointFromScreen(newPos);
        }

        private Point calculateNewRelativePosition(POINT cursorPosition)
        {
            return new Point(
                cursorPosition.x + dragAdorner!.CenterOffset.X,
                cursorPosition.y + dragAdorner.CenterOffset.Y
            );
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var element = (FrameworkElement)sender;
            adornerLayer = AdornerLayer.GetAdornerLayer(element);
            dragAdorner = new DragExternalCalendarEventAdorner(element);
            adornerLayer!.Add(dragAdorner);
            // DoDragDrop does not return until the drop completes or is cancelled, so the adorner
            // is removed only after the drag ends.
            DragDrop.DoDragDrop((DependencyObject)sender, viewModel, DragDropEffects.Move);
            adornerLayer.Remove(dragAdorner);
        }
    }
}
