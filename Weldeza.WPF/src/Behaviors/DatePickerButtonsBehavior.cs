/*
 * Lets a button placed inside a DatePicker move the picker's selected date back one day, forward
 * one day, or to today, depending on Type. On attach it finds the enclosing DatePicker with
 * FindParent, picks one click handler from Type and subscribes it. The day steps stop at
 * DisplayDateStart and DisplayDateEnd. Type must be set before the behavior is attached, because
 * it is read only once.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Behaviors
{
    public class DatePickerButtonsBehavior : Behavior<Button>
    {
        private DatePicker datePicker;

        public DatePickerButtonControl Type { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            datePicker = AssociatedObject.FindParent<DatePicker>();
            // Without an enclosing DatePicker no handler is subscribed, so the button does
            // nothing.
            if (datePicker == null) return;

            RoutedEventHandler handler;

            // Changing Type after attaching has no effect, and a value outside the three cases
            // throws here.
            switch (Type)
            {
                case DatePickerButtonControl.Previous:
                    handler = onPreviousButtonClick;
                    break;
                case DatePickerButtonControl.Next:
                    handler = onNextButtonClick;
                    break;
                case DatePickerButtonControl.Today:
                    handler = onTodayButtonClick;
                    break;
                default:
                    throw new NotImplementedException();
            }

            AssociatedObject.Click += handler;

        }

        private void onNextButtonClick(object sender, RoutedEventArgs e)
        {
            var currentDate = datePicker.SelectedDate;
            // With no selected date there is nothing to step from, so the click is ignored.
            if (currentDate == null) return;

            var nextDay = currentDate.Value.AddDays(1);

            // Only calendar dates are compared. For example, if the end is the 10th and the
            // selection is the 10th at 14:00, the next day is the 11th, which is past the 10th, so
            // the step is refused.
            if (datePicker.DisplayDateEnd != null
                && datePicker.DisplayDateEnd.Value.Date < nextDay.Date)
            {
                return;
            }

            datePicker.SelectedDate = nextDay;
        }

        private void onPreviousButtonClick(object sender, RoutedEventArgs e)
        {
            var currentDate = datePicker.SelectedDate;
            if (currentDate == null) return;

            var previousDay = currentDate.Value.AddDays(-1);

            // This mirrors the forward check: a step before DisplayDateStart's date is refused.
            if (datePicker.DisplayDateStart != null
                && datePicker.DisplayDateStart.Value.Date > previousDay.Date)
            {
                return;
            }

            datePicker.SelectedDate = previousDay;
        }

        private void onTodayButtonClick(object sender, RoutedEventArgs e)
            => datePicker.SelectedDate = DateTime.Today;

        protected override void OnDetaching()
        {
            // All three handlers are removed because only one of them was added, and removing an
            // unsubscribed handler does nothing.
            AssociatedObject.Click -= onNextButtonClick;
            AssociatedObject.Click -= onPreviousButtonClick;
            AssociatedObject.Click -= onTodayButtonClick;

            base.OnDetaching();
        }
    }
}
