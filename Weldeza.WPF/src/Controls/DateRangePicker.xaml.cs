/*
 * Wraps two date pickers as an editable range. FromDate and ToDate, two-way by default, are pushed
 * into FromDatePicker and ToDatePicker by static change callbacks, while the nullable
 * DisplayFromDate and DisplayToDate bound how far back the first calendar and how far forward the
 * second can be shown. The previous and next buttons widen the range by one day at either end,
 * each step reaching the inner pickers through those same callbacks.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weldeza.WPF.Controls
{
    public partial class DateRangePicker : UserControl
    {
        /// <summary>
        /// The DateTime.Today default is read once, when the type's static fields are initialised,
        /// so an instance that never sets FromDate starts on that day, not on the day it was
        /// created.
        /// </summary>
        public static readonly DependencyProperty FromDateProperty = DependencyProperty.Register
        (
            nameof(FromDate),
            typeof(DateTime),
            typeof(DateRangePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, fromDateChanged)
        );

        public static readonly DependencyProperty ToDateProperty = DependencyProperty.Register
            (
                nameof(ToDate),
                typeof(DateTime),
                typeof(DateRangePicker),
                new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, toDateChanged)
            );

        /// <summary>
        /// A null value leaves the calendar's end unbounded; the callback copies it straight to
        /// ToDatePicker.DisplayDateEnd.
        /// </summary>
        public static readonly DependencyProperty DisplayToDateProperty = DependencyProperty.Register
            (
                nameof(DisplayToDate),
                typeof(DateTime?),
                typeof(DateRangePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, displayToDateChanged)
            );

        public static readonly DependencyProperty DisplayFromDateProperty = DependencyProperty.Register
            (
                nameof(DisplayFromDate),
                typeof(DateTime?),
                typeof(DateRangePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, displayFromDateChanged)
            );

        public DateTime FromDate
        {
            get => (DateTime)GetValue(FromDateProperty);
            set => SetValue(FromDateProperty, value);
        }

        public DateTime ToDate
        {
            get => (DateTime)GetValue(ToDateProperty);
            set => SetValue(ToDateProperty, value);
        }

        public DateTime? DisplayToDate
        {
            get => (DateTime?)GetValue(DisplayToDateProperty);
            set => SetValue(DisplayToDateProperty, value);
        }

        public DateTime? DisplayFromDate
        {
            get => (DateTime?)GetValue(DisplayFromDateProperty);
            set => SetValue(DisplayFromDateProperty, value);
        }

        public DateRangePicker()
        {
            InitializeComponent();
            // Makes the control its own DataContext so source-less bindings on its content resolve
            // against these properties instead of the parent's data.
            DataContext = this;
            PreviousButton.Click += onPreviousClick;
            NextButton.Click += onNextClick;
        }

        private static void fromDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            // The callback is static and shared by all instances, so the sender is cast back to
            // the owning picker; any other sender is ignored.
            if (!(sender is DateRangePicker picker))
                return;

            // Runs only when the value actually changes, so assigning the same date again leaves
            // the inner picker untouched.
            picker.FromDatePicker.SelectedDate = picker.FromDate;
        }

        private static void toDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (!(sender is DateRangePicker picker))
                return;

            picker.ToDatePicker.SelectedDate = picker.ToDate;
        }

        private void onPreviousClick(object sender, RoutedEventArgs e)
        {
            // AddDays(-1) on DateTime.MinValue would throw ArgumentOutOfRangeException, so the
            // earliest date is a stopping point.
            if (FromDate <= DateTime.MinValue)
                return;

            // Moves only the start back, widening the range: day 10 becomes day 9 while ToDate
            // stays put.
            FromDate = FromDate.AddDays(-1);
        }

        private void onNextClick(object sender, RoutedEventArgs e)
        {
            // Mirrors the lower check: AddDays(1) on DateTime.MaxValue would throw.
            if (ToDate >= DateTime.MaxValue)
                return;

            ToDate = ToDate.AddDays(1);
        }

        private static void displayToDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (!(sender is DateRangePicker picker))
                return;

            picker.ToDatePicker.DisplayDateEnd = picker.DisplayToDate;
        }

        private static void displayFromDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (!(sender is DateRangePicker picker))
                return;

            picker.FromDatePicker.DisplayDateStart = picker.DisplayFromDate;
        }
    }
}
