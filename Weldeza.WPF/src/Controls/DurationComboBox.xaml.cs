/*
 * Combines an editable duration combo box with a date picker in one control. Its dependency
 * properties forward each new value to the inner controls through their change callbacks. Each
 * time the view is activated and a view model is present, the control wires several things:
 * duration presets into the combo box, opening the dropdown on focus or Up/Down, and closing it on
 * typed text. It also pushes SelectedDate into the view model, passes the view model's formatted
 * date to the picker, and tracks focus of the combo box's editable text box. The Loaded step must
 * run after the template is applied so that text box can be found.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Extensions;
using Weldeza.WPF.Behaviors;
using Weldeza.WPF.Extensions;
using Key = System.Windows.Input.Key;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class DurationComboBox : ReactiveUserControl<DurationComboBoxViewModel>
    {
        /// <summary>
        /// The default is DateTime.Today as evaluated once, when the property is registered. The
        /// property binds two-way by default, and selectedDateChanged copies each new value into
        /// durationDatePicker.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            nameof(SelectedDate),
            typeof(DateTime),
            typeof(DurationComboBox),
            new FrameworkPropertyMetadata(
                DateTime.Today,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                selectedDateChanged));

        /// <summary>
        /// Change callbacks are not raised for a default value, so "1:00" is not copied into
        /// durationComboBox by textChanged. Only later changes are copied.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(DurationComboBox),
            new FrameworkPropertyMetadata(
                "1:00",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                textChanged));

        /// <summary>
        /// Reflects the keyboard focus of the combo box's editable text box rather than this
        /// control's own focus. It is written only by the subscription made in
        /// updateIsKeyboardFocused.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardFocusedProperty = DependencyProperty.Register(
            nameof(IsKeyboardFocused),
            typeof(bool),
            typeof(DurationComboBox),
            new PropertyMetadata(false));

        /// <summary>
        /// A null value is forwarded as is, leaving the picker's start of range unset. The upper
        /// bound below works the same way.
        /// </summary>
        public static readonly DependencyProperty DisplayDateStartProperty = DependencyProperty.Register(
            nameof(DisplayDateStart),
            typeof(DateTime?),
            typeof(DurationComboBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                displayDateStartChanged));

        public static readonly DependencyProperty DisplayDateEndProperty = DependencyProperty.Register(
            nameof(DisplayDateEnd),
            typeof(DateTime?),
            typeof(DurationComboBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                displayDateEndChanged));

        /// <summary>
        /// Gets or sets the currently selected date.
        /// </summary>
        public DateTime SelectedDate
        {
            get => (DateTime)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        /// <summary>
        /// Gets or sets the text displayed in the combo box for duration.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the duration edit field currently has keyboard focus.
        /// </summary>
        public bool IsKeyboardFocused
        {
            get => (bool)GetValue(IsKeyboardFocusedProperty);
            private set => SetValue(IsKeyboardFocusedProperty, value);
        }

        public DateTime? DisplayDateStart
        {
            get => (DateTime?)GetValue(DisplayDateStartProperty);
            set => SetValue(DisplayDateStartProperty, value);
        }

        public DateTime? DisplayDateEnd
        {
            get => (DateTime?)GetValue(DisplayDateEndProperty);
            set => SetValue(DisplayDateEndProperty, value);
        }

        public DurationComboBox()
        {
            InitializeComponent();
            // Bindings without an explicit source in this control's XAML resolve against the
            // control itself, replacing any inherited DataContext.
            DataContext = this;

            // Everything added to the activation bag is disposed when the view deactivates. It is
            // wired again on the next activation.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            this.WhenAnyViewModel(setupViewModelSubscriptions)
                .DisposeWith(disposable);
        }

        private void setupViewModelSubscriptions(DurationComboBoxViewModel viewModel, CompositeDisposable disposable)
        {
            // With no view model, nothing is wired: no presets, no dropdown handling and no date
            // sync.
            if (viewModel == null)
                return;

            // Each emission replaces ItemsSource with the whole new preset collection.
            viewModel.DurationPresets
                .Subscribe(presets => durationComboBox.ItemsSource = presets)
                .DisposeWith(disposable);

            durationComboBox.Events()
                .GotKeyboardFocus
                .Subscribe(openDurationsDropdown)
                .DisposeWith(disposable);

            // PreviewTextInput fires for character input, not for arrow or navigation keys. Typing
            // text therefore closes the list, while Up/Down (below) still open it.
            durationComboBox.Events()
                .PreviewTextInput
                .Subscribe(closeDurationsDropdown)
                .DisposeWith(disposable);

            // This sync is one-way, view to view model. Changes made to the view model's
            // SelectedDate do not flow back to this property through this subscription.
            this
                .WhenAnyValue(view => view.SelectedDate)
                .BindTo(viewModel, vm => vm.SelectedDate)
                .DisposeWith(disposable);

            viewModel
                .WhenAnyValue(vm => vm.FormattedSelectedDate)
                .Subscribe(updateFormattedDate)
                .DisposeWith(disposable);

            // By Loaded the combo box template has been applied, so PART_EditableTextBox can be
            // looked up.
            durationComboBox.Events()
                .Loaded
                .Subscribe(_ => updateIsKeyboardFocused(disposable))
                .DisposeWith(disposable);

            // The handler is added with handledEventsToo set to true. Up/Down still reach this
            // subscription even after another handler marks the key event handled. RemoveHandler
            // needs no such flag.
            Observable
                .FromEventPattern<KeyEventHandler, KeyEventArgs>(
                    h => durationComboBox.AddHandler(UIElement.PreviewKeyDownEvent, h, true),
                    h => durationComboBox.RemoveHandler(UIElement.PreviewKeyDownEvent, h)
                )
                .Where(args => args.EventArgs.Key == Key.Up || args.EventArgs.Key == Key.Down)
                .Subscribe(openDurationsDropdown)
                .DisposeWith(disposable);

            // Only Escape pressed while the picker's dropdown is open passes the filter into
            // DoHandleEvent. The empty Subscribe is what starts the pipeline; without it no
            // filtering or handling runs.
            durationDatePicker.Events()
                .PreviewKeyDown
                .Where(args => args.Key == Key.Escape && durationDatePicker.IsDropDownOpen)
                .DoHandleEvent()
                .Subscribe()
                .DisposeWith(disposable);
        }

        private void updateFormattedDate(string value)
        {
            // The view model's formatted string is stored in an attached property on the picker
            // rather than in its SelectedDate.
            durationDatePicker.SetValue(DatePickerHelper.FormattedDateProperty, value);
        }

        private void openDurationsDropdown()
        {
            durationComboBox.IsDropDownOpen = true;
        }

        private void closeDurationsDropdown()
        {
            durationComboBox.IsDropDownOpen = false;
        }

        private static void selectedDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            // The pattern check tolerates a callback raised on another owner. The value is then
            // read back through the CLR wrapper, which already holds the new value inside the
            // callback.
            if (sender is not DurationComboBox dateTimeControl)
                return;

            dateTimeControl.durationDatePicker.SelectedDate = dateTimeControl.SelectedDate;
        }

        private static void textChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (sender is not DurationComboBox dateTimeControl)
                return;

            dateTimeControl.durationComboBox.Text = dateTimeControl.Text;
        }

        private static void displayDateStartChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (sender is not DurationComboBox dateTimeControl)
                return;

            dateTimeControl.durationDatePicker.DisplayDateStart = dateTimeControl.DisplayDateStart;
        }

        private static void displayDateEndChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            if (sender is not DurationComboBox dateTimeControl)
                return;

            dateTimeControl.durationDatePicker.DisplayDateEnd = dateTimeControl.DisplayDateEnd;
        }

        private void updateIsKeyboardFocused(CompositeDisposable disposable)
        {
            // If the template lacks a part by this name, or it is not a TextBox, the method
            // returns and IsKeyboardFocused keeps its last value.
            if (durationComboBox.Template.FindName("PART_EditableTextBox", durationComboBox) is not TextBox textBox)
                return;

            // The subscription joins the view-model bag, so it is disposed together with the other
            // subscriptions.
            textBox.Events()
                .IsKeyboardFocusedChanged
                .Subscribe(args => IsKeyboardFocused = (bool)args.NewValue)
                .DisposeWith(disposable);
        }
    }
}
