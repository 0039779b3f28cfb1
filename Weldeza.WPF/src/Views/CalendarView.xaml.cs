/*
 * Connects a ReactiveUI calendar view model to the WPF controls of a day view, doing its wiring
 * only when ReactiveUI activates the view. onActivated sets item sources and pushes view-model
 * streams into controls on the UI thread: the date, totals, the current-time line and the first
 * scroll position. It binds dialogs, settings switches, snap pickers and onboarding hints, then
 * runs six setup helpers for scroll memory, grid margin, the activity timeline, external
 * calendars, zoom and drag-to-create. Subscriptions go into the activation's CompositeDisposable
 * so they end with it. Several helpers look up the hosting window and stop early when none is
 * found.
 */
using System;
using System.Collections.Immutable;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Models.Calendar;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Linq.Expressions;
using ModernWpf.Controls;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared.Analytics;
using ReactiveUI;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.WPF.Behaviors;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Startup;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.Core.Services;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.WPF.Views
{
    public partial class CalendarView : ReactiveUserControl<CalendarViewModel>
    {
        /// <summary>
        /// Fixed layout values shared by the helpers below; the per-column margins are subtracted
        /// from each computed column width, and the margin pairs are chosen by current state.
        /// </summary>
        public static readonly GridLength ActivityColumnWidth = new GridLength(30);
        public static readonly GridLength ZeroWidth = new GridLength(0);
        public static readonly GridLength CalendarColumnWidth = new GridLength(2, GridUnitType.Star);
        public static readonly GridLength GridSplitterColumnWidth = new GridLength(1);
        public static readonly Thickness TimeEntryColumnsMargin = new Thickness(1, 0, 1, 0);
        public static readonly Thickness CalendarEventColumnsMargin = new Thickness(1, 0, 1, 0);
        /// <summary>
        /// updateMainGridMargin picks one of these two depending on the auto-hide scrollbar setting
        /// read through RegistryService.
        /// </summary>
        public static readonly Thickness MainGridMarginAutoHideScrollbarsOn = new Thickness(0, 10, 0, 0);
        public static readonly Thickness MainGridMarginAutoHideScrollbarsOff = new Thickness(0, 10, 16, 0);
        /// <summary>
        /// getZoomPanelMargin picks one of these two depending on whether SetupAssistant is
        /// visible.
        /// </summary>
        public static readonly Thickness ZoomPanelMarginWithSetupAssistantOn = new Thickness(0, 0, 22, 70);
        public static readonly Thickness ZoomPanelMarginWithSetupAssistantOff = new Thickness(0, 0, 19, 19);

        /// <summary>
        /// Starts at 0 and is recomputed in onActivated whenever the time entry area width or its
        /// column count changes.
        /// </summary>
        public static readonly DependencyProperty TimeEntryColumnWidthProperty = DependencyProperty.Register(
            "TimeEntryColumnWidth", typeof(double), typeof(CalendarView), new PropertyMetadata(0.0));

        /// <summary>
        /// Registered under the name of the CLR property CalendarEventColumnWidth, which reads and
        /// writes it; setupExternalCalendar keeps it updated.
        /// </summary>
        public static readonly DependencyProperty CalendarEventsColumnWidthProperty = DependencyProperty.Register(
            "CalendarEventColumnWidth", typeof(double), typeof(CalendarView), new PropertyMetadata(0.0));

        /// <summary>
        /// Used only to report that no hosting window was found while setting up zoom shortcuts.
        /// </summary>
        private readonly IAnalyticsService analyticsService;

        public double TimeEntryColumnWidth
        {
            get => (double)GetValue(TimeEntryColumnWidthProperty);
            set => SetValue(TimeEntryColumnWidthProperty, value);
        }

        public double CalendarEventColumnWidth
        {
            get => (double)GetValue(CalendarEventsColumnWidthProperty);
            set => SetValue(CalendarEventsColumnWidthProperty, value);
        }

        /// <summary>
        /// Bindings wait for onActivated, which ReactiveUI runs on each activation with a fresh
        /// CompositeDisposable that is disposed on deactivation.
        /// </summary>
        public CalendarView()
        {
            InitializeComponent();

            analyticsService = WpfDependencyContainer.Instance.AnalyticsService;

            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable d)
        {
            // Pointing DataContext at the view model lets XAML bindings resolve against it.
            DataContext = ViewModel;

            // TimeEntries and Gaps are assigned once per activation, while TimelineItems is a
            // stream, so its ItemsSource is replaced on each emission.
            TimeEntryBlocksItemsControl.ItemsSource = ViewModel.TimeEntries;
            GapsItemsControl.ItemsSource = ViewModel.Gaps;
            ViewModel.TimelineItems
                .ObserveOnMainThread()
                .Subscribe(items => TimelineItemsControl.ItemsSource = items)
                .DisposeWith(d);

            // Each column gets the area width split by the column count, minus both margins, and
            // is clamped at 0. Example: width 300 with 3 columns gives 300 / 3 - 1 - 1 = 98; with
            // 0 columns the divisor is raised to 1, giving 298.
            this.WhenAnyValue(view => view.TimeEntryBlocksItemsControl.ActualWidth)
                .CombineLatest(ViewModel.WhenAnyValue(vm => vm.TimeEntriesColumnsCount),
                    (width, columns) => width / Math.Max(columns, 1) - TimeEntryColumnsMargin.Left - TimeEntryColumnsMargin.Right)
                .Subscribe(width => TimeEntryColumnWidth = Math.Max(width, 0))
                .DisposeWith(d);

            // The date picker and the selected day go both ways.
            ViewModel.SelectedDate
                .ObserveOnMainThread()
                .Subscribe(date => datePicker.SelectedDate = date)
                .DisposeWith(d);
            // Only picker changes that land on a different day from the view model's are
            // forwarded, so the value the view model just pushed into the picker is not sent back.
            // The time of day is dropped before Accept.
            Observable.FromEventPattern<SelectionChangedEventArgs>(datePicker, nameof(DatePicker.SelectedDateChanged))
                .Select(_ => datePicker.SelectedDate)
                .Where(date => date.HasValue && date.Value.Date != ViewModel.SelectedDate.Value.Date)
                .Subscribe(date => ViewModel.SelectedDate.Accept(date.Value.Date))
                .DisposeWith(d);
            // The view model's day label is written into the DatePickerHelper.FormattedDate
            // attached property of the picker.
            ViewModel.SelectedDayLabel.ObserveOnMainThread().Subscribe(updateDatePickerLabel).DisposeWith(d);

            // CombineLatest waits until both total and label have emitted, then refreshes text and
            // tooltip together; the week total below only feeds a tooltip.
            ViewModel.TotalTimeTrackedSelectedDay
                .CombineLatest(ViewModel.SelectedDayLabel, (total, label) => (total, label))
                .ObserveOnMainThread()
                .Subscribe(day => updateTotalTimeTrackedSelectedDay(day.total, day.label))
                .DisposeWith(d);
            ViewModel.TotalTimeTrackedSelectedWeek
                .CombineLatest(ViewModel.SelectedWeekLabel, (total, label) => (total, label))
                .ObserveOnMainThread()
                .Subscribe(week => updateTotalTimeTrackedSelectedWeek(week.total, week.label))
                .DisposeWith(d);

            // The current-time line sits on a Canvas at the offset from the view model and is
            // collapsed unless today is the selected day.
            ViewModel.CurrentTimeOffset
                .ObserveOnMainThread()
                .Subscribe(offset => Canvas.SetTop(CurrentTimeLine, offset))
                .DisposeWith(d);
            ViewModel.IsTodaySelected
                .ObserveOnMainThread()
                .Subscribe(isToday => CurrentTimeLine.Visibility = isToday.CollapseIfFalse())
                .DisposeWith(d);

            // A remembered scroll position wins; otherwise the view opens around the current time.
            ViewModel.ClosestTimeEntryOffsetForCurrentTime
                .Take(1)
                .ObserveOnMainThread()
                .Subscribe(offset => MainViewScroll.ScrollToVerticalOffset(
                    ViewModel.LastVerticalOffset.Value ?? getVerticalOffsetForCurrentTime(offset)))
                .DisposeWith(d);

            // Each dialog interaction is attached to this view for the lifetime of the activation.
            ViewModel.DeleteTimeEntryDialog.BindToView(this).DisposeWith(d);
            ViewModel.FavoriteAlreadyExistsDialog.BindToView(this).DisposeWith(d);
            ViewModel.FavoriteMissingDescriptionAndProjectDialog.BindToView(this).DisposeWith(d);
            ViewModel.SplitTimeEntryRestrictionDialog.BindToView(this).DisposeWith(d);
            ViewModel.OpenEditDialog.BindToView(this).DisposeWith(d);
            ViewModel.OpenSplitDialog.BindToView(this).DisposeWith(d);

            // Toggles of the record switch are pushed into RecordActivity; the second subscription
            // below starts with the current IsOn so the sync panel has the right visibility before
            // any toggle.
            recordActivitySwitch.ToggleStateChanged()
                .Subscribe(ViewModel.RecordActivity.OnNext)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SyncActivityTimelineEvents, view => view.syncActivityTimelineEventsSwitch.IsOn)
                .DisposeWith(d);
            recordActivitySwitch.ToggleStateChanged()
                .StartWith(recordActivitySwitch.IsOn)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .Subscribe(updateSyncLocalActivityVisibility)
                .DisposeWith(d);

            // Both combo boxes show the same list of snap options and display each option's Text.
            snapInitialLocationComboBox.DisplayMemberPath = nameof(CalendarViewModel.SnapTimeViewModel.Text);
            snapDurationComboBox.DisplayMemberPath = nameof(CalendarViewModel.SnapTimeViewModel.Text);
            snapInitialLocationComboBox.ItemsSource = ViewModel.AvailableSnapTimeViewModels;
            snapDurationComboBox.ItemsSource = ViewModel.AvailableSnapTimeViewModels;
            // The converters map the stored snap value to the list item with the same SnapTime, or
            // null if none matches, and map the selected item back to its SnapTime, falling back
            // to default when nothing or something else is selected.
            this.Bind(ViewModel, vm => vm.SnapInitialLocation, view => view.snapInitialLocationComboBox.SelectedItem,
                    snap => ViewModel.AvailableSnapTimeViewModels.FirstOrDefault(item => item.SnapTime == snap),
                    item => (item as CalendarViewModel.SnapTimeViewModel)?.SnapTime ?? default)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SnapDuration, view => view.snapDurationComboBox.SelectedItem,
                    snap => ViewModel.AvailableSnapTimeViewModels.FirstOrDefault(item => item.SnapTime == snap),
                    item => (item as CalendarViewModel.SnapTimeViewModel)?.SnapTime ?? default)
                .DisposeWith(d);

            // SetupAssistant receives each new setup assistant view model as it changes.
            ViewModel.WhenAnyValue(vm => vm.SetupAssistantViewModel)
                .ObserveOnMainThread()
                .Subscribe(updateSetupAssistant)
                .DisposeWith(d);

            // The view model opens and closes each hint; each hint is anchored to its control, and
            // both share the same dismiss action.
            ViewModel.ShowExternalCalendarHint.BindTo(this, view => view.onboardingHintExternalCalendar.IsOpen).DisposeWith(d);
            onboardingHintExternalCalendar.PopupPlacementTarget = calendarSettingsButton;
            onboardingHintExternalCalendar.SkipStep = ViewModel.SkipExternalCalendarHint;
            onboardingHintExternalCalendar.DismissFlow = ViewModel.DismissCalendarOnboarding;
            ViewModel.ShowTimelineActivityHint.BindTo(this, view => view.onboardingHintTimelineActivity.IsOpen).DisposeWith(d);
            onboardingHintTimelineActivity.PopupPlacementTarget = activityTimeline;
            onboardingHintTimelineActivity.SkipStep = ViewModel.SkipTimelineActivityHint;
            onboardingHintTimelineActivity.DismissFlow = ViewModel.DismissCalendarOnboarding;

            // These helpers run after the bindings above and register their own subscriptions on
            // the same disposable.
            setupVerticalOffsetPersistence(d);
            setupMainGridLayout(d);
            setupActivityTimelineViewModel(d);
            setupExternalCalendar(d);
            setupZoomLevelControls(d);
            setupDragToCreateTimeEntry(d);
        }

        /// <summary>
        /// The first ScrollChanged, raised by initial layout, is skipped, events without vertical
        /// movement are ignored, and Throttle stores only the offset reached 500 ms after scrolling
        /// stops. Throttle emits off the UI thread by default, hence the switch back before Accept.
        /// </summary>
        private void setupVerticalOffsetPersistence(CompositeDisposable d)
        {
            MainViewScroll.Events().ScrollChanged
                .Skip(1)
                .Where(args => Math.Abs(args.VerticalChange) > 0)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(args => args.VerticalOffset)
                .ObserveOnMainThread()
                .Subscribe(offset => ViewModel.LastVerticalOffset.Accept(offset))
                .DisposeWith(d);

            // Without a window the midnight reset below is not wired up.
            var window = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (window == null)
                return;

            window.Events().Activated
                .WhereLatestFrom(ViewModel.MidnightPassedSinceLastActivation)
                .Subscribe(resetMidnightPassedSinceLastActivation)
                .DisposeWith(d);
        }

        /// <summary>
        /// Clearing the remembered offset makes the next activation place the view using
        /// getVerticalOffsetForCurrentTime instead of the stored position, and clearing the flag
        /// stops the reset from repeating.
        /// </summary>
        private void resetMidnightPassedSinceLastActivation()
        {
            ViewModel.LastVerticalOffset.Accept(null);
            ViewModel.MidnightPassedSinceLastActivation.Accept(false);
        }

        private void updateSetupAssistant(SetupAssistantViewModel viewModel)
            => SetupAssistant.ViewModel = viewModel;

        /// <summary>
        /// The margin is set now and again on each window activation, so a change to the scrollbar
        /// setting shows up when the window regains focus.
        /// </summary>
        private void setupMainGridLayout(CompositeDisposable d)
        {
            updateMainGridMargin();

            var window = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (window == null)
                return;

            window.Events().Activated
                .Subscribe(_ => updateMainGridMargin())
                .DisposeWith(d);
        }

        private void updateMainGridMargin()
        {
            MainViewGrid.Margin = RegistryService.IsAutoHideScrollbarsOn()
                ? MainGridMarginAutoHideScrollbarsOn
                : MainGridMarginAutoHideScrollbarsOff;
        }

        /// <summary>
        /// The child timeline view model is activated by hand here, and Disposable.Create
        /// deactivates it when this activation's disposable is disposed, pairing the two lifetimes.
        /// </summary>
        private void setupActivityTimelineViewModel(CompositeDisposable d)
        {
            ViewModel.ActivityTimelineViewModel.Activator.Activate();
            this.OneWayBind(
                ViewModel,
                vm => vm.ActivityTimelineViewModel.Chunks,
                view => view.activityTimeline.ItemsSource
            ).DisposeWith(d);
            Disposable
                .Create(deactivateActivityTimelineViewModel)
                .DisposeWith(d);
        }

        private void deactivateActivityTimelineViewModel()
            => ViewModel.ActivityTimelineViewModel.Activator.Deactivate();

        private void setupExternalCalendar(CompositeDisposable d)
        {
            // The connect and settings buttons run the same command; only their visibility
            // differs.
            this.BindCommand(ViewModel,
                    vm => vm.OpenExternalCalendarSettings,
                    view => view.externalCalendarConnectButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel,
                    vm => vm.OpenExternalCalendarSettings,
                    view => view.externalCalendarSettingsButton)
                .DisposeWith(d);

            // Share lets the visibility bindings and the column toggle below use one subscription
            // to the integrations stream. The connect button shows only without integrations, and
            // the events switch panel and settings button only with them.
            var hasIntegrations = ViewModel.ExternalCalendarIntegrations
                .Select(integrations => integrations.Any())
                .Share();

            hasIntegrations
                .Select(VisibilityConverterExtensions.CollapseIfTrue)
                .BindTo(this, view => view.externalCalendarConnectButton.Visibility)
                .DisposeWith(d);

            hasIntegrations
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.showCalendarEventsPanel.Visibility)
                .DisposeWith(d);

            hasIntegrations
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.externalCalendarSettingsButton.Visibility)
                .DisposeWith(d);

            this.Bind(
                ViewModel,
                vm => vm.ShowCalendarEvents,
                view => view.ShowCalendarEventsSwitch.IsOn
            ).DisposeWith(d);

            var showCalendarEvents = ViewModel.WhenAnyValue(vm => vm.ShowCalendarEvents);

            // The events column appears only while integrations exist and the show-events setting
            // is on; CombineLatest re-evaluates it when either changes.
            hasIntegrations
                .CombineLatest(showCalendarEvents)
                .Subscribe(showHideCalendarEventsBlocksItemsControl)
                .DisposeWith(d);

            // The error icon is visible only while events are shown and a pull failure value is
            // present; its tooltip text is set separately from the same failure stream.
            showCalendarEvents
                .CombineLatest(ViewModel.ExternalCalendarPullFailureReceived, shouldExternalCalendarPullErrorIconBeVisible)
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.externalCalendarPullErrorIcon.Visibility)
                .DisposeWith(d);

            ViewModel.ExternalCalendarPullFailureReceived
                .Subscribe(updateExternalCalendarErrorTooltip)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.ExternalCalendarEvents,
                    view => view.CalendarEventsBlocksItemsControl.ItemsSource
                )
                .DisposeWith(d);

            // Event column width follows the same formula as time entries. Example: area width 400
            // with 2 columns gives 400 / 2 - 2 = 198.
            this
                .WhenAnyValue(view => view.CalendarEventsBlocksItemsControl.ActualWidth)
                .CombineLatest(
                    ViewModel
                        .WhenAnyValue(vm => vm.CalendarEventsColumnsCount),
                    getCalendarEventColumnWidth
                )
                .Subscribe(columnWidth => { CalendarEventColumnWidth = columnWidth; })
                .DisposeWith(d);

            // Each window activation requests a fresh pull of external calendars. When no window
            // is found, neither the pull nor the drop zone below is set up.
            var window = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (window == null)
                return;

            window.Events().Activated
                .Subscribe(_ => triggerExternalCalendarsPull())
                .DisposeWith(d);

            setUpDragAndDropZoneForExternalCalendarEvents(d);
        }

        /// <summary>
        /// The events column and its splitter are collapsed together to zero width; when shown, the
        /// column takes a 2* star share.
        /// </summary>
        private void showHideCalendarEventsBlocksItemsControl(bool hasIntegrations, bool isShowCalendarEventsSettingTurnedOn)
        {
            var shouldShowEventsColumn = hasIntegrations && isShowCalendarEventsSettingTurnedOn;
            CalendarEventsColumn.Width = shouldShowEventsColumn ? CalendarColumnWidth : ZeroWidth;
            CalendarEventsSplitterColumn.Width = shouldShowEventsColumn ? GridSplitterColumnWidth : ZeroWidth;
        }

        private void setUpDragAndDropZoneForExternalCalendarEvents(CompositeDisposable d)
        {
            // Dropping an external calendar event onto the time entry area is what turns it into
            // an entry through DropCalendarEventCommand.
            TimeEntryBlocksItemsControl.AllowDrop = true;
            TimeEntryBlocksItemsControl
                .Events()
                .Drop
                .Subscribe(handleDropOnTimeEntryBlocksItemsControl)
                .DisposeWith(d);
        }

        private void handleDropOnTimeEntryBlocksItemsControl(DragEventArgs e)
        {
            // Drops that do not carry an ExternalCalendarEventBlockViewModel are ignored.
            if (!e.Data.GetDataPresent(typeof(ExternalCalendarEventBlockViewModel)))
                return;

            var calendarEventViewModel = e.Data.GetData(typeof(ExternalCalendarEventBlockViewModel));
            ViewModel.DropCalendarEventCommand.Execute(calendarEventViewModel);
        }

        private double getCalendarEventColumnWidth(double eventAreaWidth, int columnsCount)
        {
            var totalMargin = CalendarEventColumnsMargin.Left + CalendarEventColumnsMargin.Right;
            return eventAreaWidth / columnsCount - totalMargin;
        }

        private void triggerExternalCalendarsPull()
            => ViewModel.ExternalCalendarsPullTrigger.Accept(Unit.Default);

        /// <summary>
        /// Centers the current time unless a time entry offset exists at or above the current time
        /// and within one viewport height of it, in which case the view scrolls to that entry.
        /// Example: current time at 900, height 600, so centered is 600. An entry at 500 gives 600
        /// + 500 = 1100 ≥ 900, so 500 is used; an entry at 200 gives 800 &lt; 900, so 600 is used.
        /// </summary>
        private double getVerticalOffsetForCurrentTime(CalendarViewModel.ClosestTimeEntryOffset offset)
        {
            var timeEntryOffset = offset.TimeEntryOffset;
            var currentTimeOffset = offset.CurrentTimeOffset;
            var centeredOffset = currentTimeOffset - MainViewScroll.ActualHeight / 2;
            if (!timeEntryOffset.HasValue) return centeredOffset;
            if (timeEntryOffset > currentTimeOffset) return centeredOffset;
            if (MainViewScroll.ViewportHeight + timeEntryOffset < currentTimeOffset) return centeredOffset;
            return timeEntryOffset.Value;
        }

        private void setupZoomLevelControls(CompositeDisposable d)
        {
            // The zoom panel margin follows SetupAssistant visibility.
            this
                .WhenAnyValue(v => v.SetupAssistant.Visibility)
                .Select(getZoomPanelMargin)
                .BindTo(this, view => view.zoomPanel.Margin)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ZoomInCommand, view => view.zoomInButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ZoomOutCommand, view => view.zoomOutButton)
                .DisposeWith(d);
            // Ctrl with the mouse wheel zooms in or out through the same commands as the buttons.
            this.Events().ScrollUp(ModifierKeys.Control, true)
                .InvokeCommand(ViewModel.ZoomInCommand)
                .DisposeWith(d);
            this.Events().ScrollDown(ModifierKeys.Control, true)
                .InvokeCommand(ViewModel.ZoomOutCommand)
                .DisposeWith(d);

            // ObserveUpdates supplies the old and new hour height together, which
            // updateScrollPositionForZoom needs to rescale the offset.
            ViewModel.HourHeight.ObserveUpdates()
                .Subscribe(updateScrollPositionForZoom)
                .DisposeWith(d);
            
            // With no window, the analytics event records the failure and the keyboard shortcuts
            // are not bound.
            var parentWindow = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            if (parentWindow == null)
            {
                analyticsService.Track(new GetWindowFailedEvent(AppScreen.Calendar));
                return;
            }

            // Each zoom direction is bound to both the main-keyboard and numeric-keypad plus and
            // minus keys.
            parentWindow
                .BindKeyboardShortcut(ViewModel.ZoomInCommand, Key.OemPlus, ModifierKeys.Control)
                .DisposeWith(d);
            parentWindow
                .BindKeyboardShortcut(ViewModel.ZoomInCommand, Key.Add, ModifierKeys.Control)
                .DisposeWith(d);
            parentWindow
                .BindKeyboardShortcut(ViewModel.ZoomOutCommand, Key.OemMinus, ModifierKeys.Control)
                .DisposeWith(d);
            parentWindow
                .BindKeyboardShortcut(ViewModel.ZoomOutCommand, Key.Subtract, ModifierKeys.Control)
                .DisposeWith(d);
        }

        private Thickness getZoomPanelMargin(Visibility setupAssistantVisibility)
            => setupAssistantVisibility == Visibility.Visible
                ? ZoomPanelMarginWithSetupAssistantOn : ZoomPanelMarginWithSetupAssistantOff;

        /// <summary>
        /// Keeps the same time of day under a fixed screen point after the hour height changes by
        /// scaling its content position by New / Old. With Ctrl held, as during wheel zoom, the
        /// anchor is the mouse, otherwise the viewport center. Example: Old 60, New 90, offset 300,
        /// mouse at 100 gives (100 + 300) / 60 * 90 - 100 = 500.
        /// </summary>
        private void updateScrollPositionForZoom(Weldeza.Core.Extensions.ObservableExtensions.ObservableValueUpdate<double> hourHeightUpdate)
        {
            double verticalOffset;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                var mousePosition = Mouse.GetPosition(MainViewScroll);
                verticalOffset = (mousePosition.Y + MainViewScroll.VerticalOffset) / hourHeightUpdate.Old * hourHeightUpdate.New - mousePosition.Y;
            }
            else
            {
                verticalOffset = (MainViewScroll.VerticalOffset + MainViewScroll.ViewportHeight / 2) / hourHeightUpdate.Old * hourHeightUpdate.New - MainViewScroll.ViewportHeight / 2;
            }
            MainViewScroll.ScrollToVerticalOffset(verticalOffset);
        }

        /// <summary>
        /// The day total is shown directly and repeated in its tooltip as "label: total".
        /// </summary>
        private void updateTotalTimeTrackedSelectedDay(string totalTime, string label)
        {
            totalTimeTrackedSelectedDayTextBlock.Text = totalTime;
            tooltipTotalTimeTrackedSelectedDayTextBlock.Text = label + ": " + totalTime;
        }

        private void updateTotalTimeTrackedSelectedWeek(string totalTime, string label)
        {
            tooltipTotalTimeTrackedSelectedWeekTextBlock.Text = label + ": " + totalTime;
        }

        private void updateDatePickerLabel(string label)
            => datePicker.SetValue(DatePickerHelper.FormattedDateProperty, label);

        /// <summary>
        /// The preview rectangle binds to the drag-to-create view model and carries a tooltip
        /// adorner.
        /// </summary>
        private void setupDragToCreateTimeEntry(CompositeDisposable disposable)
        {
            DragToCreatePreviewRectangle.DataContext = ViewModel.DragToCreateTimeEntry;
            DragToCreatePreviewRectangle.AddAdorner<DragToCreateTooltipAdorner>();

            // The DragCanvas inside the time entry area relays its dragging, completed and
            // cancelled events to the matching view-model relays.
            TimeEntryBlocksItemsControl
                .FindChild<DragCanvas>()
                .BindRelay(c => c.Dragging, ViewModel.DragToCreateTimeEntry.Dragging, disposable)
                .BindRelay(c => c.DragCompleted, ViewModel.DragToCreateTimeEntry.DragCompleted, disposable)
                .BindRelay(c => c.DragCancelled, ViewModel.DragToCreateTimeEntry.DragCancelled, disposable);

            ViewModel.DragToCreateTimeEntry.DragPreviewRectanglePositioning.Subscribe(
                measure =>
                {
                    // A null measure collapses the preview to height 0 at the top.
                    DragToCreatePreviewRectangle.Height = measure?.Height ?? 0;
                    Canvas.SetTop(DragToCreatePreviewRectangle, measure?.Top ?? 0);
                }).DisposeWith(disposable);
        }

        private void updateSyncLocalActivityVisibility(Visibility visibility)
            => syncLocalActivityPanel.Visibility = visibility;

        private void updateExternalCalendarErrorTooltip(ExternalCalendarPullFailure? failure)
        {
            // A null failure, or any value other than Offline or Unknown, leaves the tooltip
            // empty.
            var tooltipLabel = failure switch
            {
                ExternalCalendarPullFailure.Offline => Weldeza.Shared.Resources.ExternalCalendarOfflinePullError,
                ExternalCalendarPullFailure.Unknown => Weldeza.Shared.Resources.ExternalCalendarUnknownPullError,
                _ => ""
            };
            externalCalendarPullErrorIcon.ToolTip = tooltipLabel;
        }

        /// <summary>
        /// Used by CombineLatest in setupExternalCalendar to drive the error icon's visibility.
        /// </summary>
        private bool shouldExternalCalendarPullErrorIconBeVisible(bool showCalendarEvents, ExternalCalendarPullFailure? failure)
            => showCalendarEvents && failure.HasValue;
    }
}
