/*
 * Lets the user pick a set of weekdays through seven tagged check boxes, keeping the Selection
 * property, the check boxes and a read-only summary Text in step. A new Selection pushes its days
 * into the check boxes, while a user click goes the other way by toggling that day in Selection.
 * BeginningOfWeek only reorders the same check box instances inside daysList. The summary is
 * always rebuilt from the check boxes' current state, not from Selection itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.WPF.Controls
{
    public partial class DaysOfWeekSelector : UserControl
    {
        /// <summary>
        /// Built once from the XAML children, keyed by each box's Tag parsed as a DayOfWeek; two
        /// boxes with the same tag make ToDictionary throw.
        /// </summary>
        private readonly Dictionary<DayOfWeek, CheckBox> checkBoxes;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DaysOfWeekSelector), new PropertyMetadata(null));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            private set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty BeginningOfWeekProperty =
            DependencyProperty.Register(
                "BeginningOfWeek",
                typeof(DayOfWeek),
                typeof(DaysOfWeekSelector),
                new PropertyMetadata(DayOfWeek.Monday, onBeginningOfWeekChanged));

        public DayOfWeek BeginningOfWeek
        {
            get => (DayOfWeek)GetValue(BeginningOfWeekProperty);
            set => SetValue(BeginningOfWeekProperty, value);
        }

        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register(
                "Selection",
                typeof(WeekDaysCollection),
                typeof(DaysOfWeekSelector),
                new PropertyMetadata(WeekDaysCollection.Default, onWeekDaysCollectionChanged));

        public WeekDaysCollection Selection
        {
            get => (WeekDaysCollection)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        private static void onWeekDaysCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var selector = (DaysOfWeekSelector)obj;
            var days = (WeekDaysCollection)e.NewValue;

            // A null Selection leaves the check boxes and Text as they were.
            if (days == null) return;

            Enum.GetValues<DayOfWeek>().ForEach(day =>
            {
                // Each IsChecked write may raise Checked or Unchecked; the handler then finds the
                // box already matches the new Selection and does not toggle it again.
                selector.checkBoxes[day].IsChecked = days.IsSelected(day);
            });

            selector.updateSummaryText();
        }

        private static void onBeginningOfWeekChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var selector = (DaysOfWeekSelector)obj;
            selector.daysList.Children.Clear();
            // Seven consecutive indices wrapped by modulo 7: a start of Monday (1) yields 1 to 7,
            // and 7 % 7 puts Sunday last.
            Enumerable.Range((int)e.NewValue, 7)
                .Select(index => (DayOfWeek)(index % 7))
                .Select(day => selector.checkBoxes[day])
                .ForEach(checkBox => selector.daysList.Children.Add(checkBox));

            selector.updateSummaryText();
        }

        public DaysOfWeekSelector()
        {
            InitializeComponent();

            checkBoxes = daysList.Children.OfType<CheckBox>().ToDictionary(getDayOfWeek);

            checkBoxes.Values.ForEach(checkBox =>
            {
                // Both events share one handler, which reads the box's new state itself.
                checkBox.Checked += onCheckBoxIsCheckedChanged;
                checkBox.Unchecked += onCheckBoxIsCheckedChanged;
            });

            updateSummaryText();
        }

        private void onCheckBoxIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var day = getDayOfWeek(checkBox);

            // Toggling only on a mismatch stops the echo when onWeekDaysCollectionChanged sets the
            // boxes, so Selection does not flip twice.
            if (checkBox.IsChecked != Selection.IsSelected(day))
            {
                Selection = Selection.Toggle(day);
                updateSummaryText();
            }
        }

        private void updateSummaryText()
        {
            Text = GetSelectedDays().GetText(BeginningOfWeek);
        }

        private void togglePopup(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = !popup.IsOpen;
        }

        private DayOfWeek getDayOfWeek(CheckBox checkBox) =>
            checkBox.Tag.ToString().Parse<DayOfWeek>(true);

        /// <summary>
        /// An indeterminate box (IsChecked null) counts as not selected.
        /// </summary>
        public Dictionary<DayOfWeek, bool> GetSelectedDays() =>
            checkBoxes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.IsChecked ?? false);
    }
}
