/*
 * Drives the calendar tab. It turns streams of time entries, time entry suggestions, external
 * calendar events, the current user and preferences into positioned block view models, gaps,
 * timeline labels, column counts and formatted totals for the selected day and week. The
 * constructor builds every command first and then runs the setup methods, which share state
 * through private subjects: zoomLevel, hourHeight, defaultWorkspaceId, runningTimeEntry and
 * others. Layouts are rebuilt on each emission, and SourceCache or SourceList diffs then apply
 * only the changed items to the bound collections on the main scheduler. User actions from blocks,
 * gaps and context menus reach the interactors through the commands and private handlers, and
 * settings shown in the view are written back to preferences with echo filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Desktop.UI.Extensions;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.DesktopShortcuts;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Unit = System.Reactive.Unit;
using TimeEntryExtensions = Weldeza.Shared.Models.Extensions.TimeEntryExtensions;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Exposes the calendar to the view through observables, bound read-only collections, reactive
    /// properties and commands. All wiring happens in the constructor; nothing in this class
    /// subscribes on activation.
    /// </summary>
    public class CalendarViewModel : ReactiveObject, ITabViewModel, ILoadableViewModel, IActivatableViewModel
    {
        private readonly IRootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly ITimeService timeService;
        private readonly IDesktopShortcutsService desktopShortcutsService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IOnboardingService onboardingService;
        private readonly ITimeEntrySuggestionsService timeEntrySuggestionService;

        /// <summary>
        /// Holds one id so that a late subscriber gets the latest one at once. Entry creation
        /// awaits Take(1) on it, so creation paths wait until the current user has a default
        /// workspace.
        /// </summary>
        private readonly ReplaySubject<long> defaultWorkspaceId = new ReplaySubject<long>(1);
        /// <summary>
        /// Recomputed from the current user on every subscription; the week total and the week
        /// label both combine it.
        /// </summary>
        private readonly IObservable<DayOfWeek> beginningOfWeek;
        /// <summary>
        /// Replays the latest integration list to the view, which may subscribe after the
        /// interactor has emitted.
        /// </summary>
        private readonly ReplaySubject<IEnumerable<IExternalCalendarIntegration>> externalCalendarIntegrations = new ReplaySubject<IEnumerable<IExternalCalendarIntegration>>(1);
        /// <summary>
        /// Assigned by Bind in setupExternalCalendar; the public property reads through this field.
        /// </summary>
        private ReadOnlyObservableCollection<ExternalCalendarEventBlockViewModel> externalCalendarEvents;
        /// <summary>
        /// Created without a buffer size, so a late subscriber receives every offset emitted so
        /// far, in order, ending with the latest.
        /// </summary>
        private readonly ReplaySubject<double?> firstTimeEntryOffsetForSelectedDate = new ReplaySubject<double?>();
        /// <summary>
        /// Also unbounded: each late subscriber replays all past values. Fed from the
        /// day/zoom-filtered block stream combined with CurrentTimeOffset.
        /// </summary>
        private readonly ReplaySubject<ClosestTimeEntryOffset> closestTimeEntryOffsetForCurrentTime = new ReplaySubject<ClosestTimeEntryOffset>();
        /// <summary>
        /// Assigned by Bind in setupTimeEntriesLayout. The running-duration ticker also observes
        /// this collection.
        /// </summary>
        private ReadOnlyObservableCollection<TimeEntryBlockViewModel> timeEntries;

        /// <summary>
        /// Keeps the latest label list so the view gets it whenever it subscribes.
        /// </summary>
        private readonly ReplaySubject<IEnumerable<TimelineItemViewModel>> timelineItems = new ReplaySubject<IEnumerable<TimelineItemViewModel>>(1);

        /// <summary>
        /// Subscribed by many streams in this class. Each one combines or selects a single
        /// preference field.
        /// </summary>
        private readonly IObservable<Preferences> preferences;

        private readonly BehaviorSubject<DurationFormat> durationFormat = new BehaviorSubject<DurationFormat>(DurationFormat.Classic);

        /// <summary>
        /// Seeded with an empty string so that bindings show nothing instead of waiting for the
        /// first total.
        /// </summary>
        private readonly BehaviorSubject<string> totalTimeTrackedSelectedDay = new BehaviorSubject<string>(string.Empty);
        private readonly BehaviorSubject<string> totalTimeTrackedSelectedWeek = new BehaviorSubject<string>(string.Empty);

        /// <summary>
        /// Empty until the selected date and preferences have both emitted.
        /// </summary>
        private readonly BehaviorSubject<string> selectedDayLabel = new BehaviorSubject<string>(string.Empty);
        private readonly BehaviorSubject<string> selectedWeekLabel = new BehaviorSubject<string>(string.Empty);

        /// <summary>
        /// Seeded from the default zoom level, so layout streams that combine hourHeight can emit
        /// before preferences load.
        /// </summary>
        private readonly BehaviorSubject<double> hourHeight = new BehaviorSubject<double>((double)CalendarZoomLevel.Hour.ToHourHeight());
        /// <summary>
        /// Read synchronously by zoomIn and zoomOut through Value, and combined by
        /// setupTimelineItems, so it needs a seed before preferences arrive.
        /// </summary>
        private readonly BehaviorSubject<CalendarZoomLevel> zoomLevel = new BehaviorSubject<CalendarZoomLevel>(CalendarZoomLevel.Hour);
        /// <summary>
        /// Fed from the pomodoro service in the constructor; removeTimeEntry reads its current
        /// value to choose between stopping the session and asking for confirmation.
        /// </summary>
        private readonly BehaviorSubject<bool> isPomodoroRunning = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Null until ObserveRunningTimeEntry emits.
        /// preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields reads its Value
        /// directly.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry = new BehaviorSubject<TimeEntry>(null);
        /// <summary>
        /// True only when the start/stop input mode preference is Manual. setupGaps combines it.
        /// </summary>
        private readonly BehaviorSubject<bool> isManualMode = new BehaviorSubject<bool>(false);
        
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Loaded through rootViewModel with the same HourHeight and SelectedDate streams, so the
        /// activity timeline scrolls and zooms with the calendar.
        /// </summary>
        public ActivityTimelineViewModel ActivityTimelineViewModel { get; }

        /// <summary>
        /// Null whenever the setup assistant service reports it inactive; see
        /// updateSetupAssistantViewModel.
        /// </summary>
        [Reactive]
        public SetupAssistantViewModel SetupAssistantViewModel { get; private set; }

        public string Header => Resources.Calendar;

        /// <summary>
        /// Acts both ways. The view pushes toggles into it, and setupActivityRecording pushes the
        /// stored RecordTimeline value into it.
        /// </summary>
        public ISubject<bool> RecordActivity { get; }

        [Reactive]
        public bool SyncActivityTimelineEvents { get; set; }

        [Reactive]
        public bool ShowCalendarEvents { get; set; }

        public IObservable<IEnumerable<IExternalCalendarIntegration>> ExternalCalendarIntegrations { get; }

        public ReadOnlyObservableCollection<ExternalCalendarEventBlockViewModel> ExternalCalendarEvents => externalCalendarEvents;
        
        /// <summary>
        /// Starts at today's local date. It also receives the time service's midnight stream,
        /// mapped to DateTime. Every day-dependent stream in this class combines it.
        /// </summary>
        public BehaviorRelay<DateTime> SelectedDate { get; }

        public IObservable<IEnumerable<TimelineItemViewModel>> TimelineItems { get; }

        public IObservable<bool> IsTodaySelected { get; }

        /// <summary>
        /// The pixel position of the current local time of day at the current hour height. Assigned
        /// by setupCurrentTimeLine.
        /// </summary>
        public IObservable<int> CurrentTimeOffset { get; private set; }

        /// <summary>
        /// Null for a day without blocks, which lets the view tell an empty day from an offset of
        /// zero.
        /// </summary>
        public IObservable<double?> FirstTimeEntryOffsetForSelectedDate { get; private set; }
        
        public IObservable<ClosestTimeEntryOffset> ClosestTimeEntryOffsetForCurrentTime { get; private set; }

        public ReadOnlyObservableCollection<TimeEntryBlockViewModel> TimeEntries => timeEntries;

        /// <summary>
        /// Assigned through the Bind callback in setupGaps rather than an out field.
        /// </summary>
        public ReadOnlyObservableCollection<GapViewModel> Gaps { get; private set; }

        public IObservable<string> TotalTimeTrackedSelectedDay { get; }

        public IObservable<string> TotalTimeTrackedSelectedWeek { get; }

        public IObservable<string> SelectedDayLabel { get; }

        public IObservable<string> SelectedWeekLabel { get; }
        
        /// <summary>
        /// Handled by the view. Its result decides whether removeTimeEntry deletes outside a
        /// pomodoro.
        /// </summary>
        public DeleteTimeEntryDialogInteraction DeleteTimeEntryDialog { get; }
        public FavoriteAlreadyExistsDialogInteraction FavoriteAlreadyExistsDialog { get; }
        public FavoriteMissingDescriptionAndProjectDialogInteraction FavoriteMissingDescriptionAndProjectDialog { get; }
        public SplitTimeEntryRestrictionDialogInteraction SplitTimeEntryRestrictionDialog { get; }
        
        /// <summary>
        /// Created through rootViewModel, unlike the four dialog interactions above, which are
        /// constructed directly.
        /// </summary>
        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditDialog { get; }
        public ViewModelInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput> OpenSplitDialog  { get; }
        /// <summary>
        /// Wraps openEditView. It is passed to the block commands, the gaps, drag-to-create and the
        /// activity timeline, so every edit request from those sources goes through the same
        /// pomodoro check.
        /// </summary>
        private ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> openEditDialogCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> RemoveTimeEntryCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> ContinueTimeEntryCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> StartTimeEntryFromEndCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> CreateTimeEntryFromEndCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> SplitTimeEntryCommand { get; }

        public ReactiveCommand<TimeEntryBlockViewModel, Unit> PinAsFavoriteCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> CreateDesktopShortcutCommand { get; }

        /// <summary>
        /// Returns the block it was given. setupTimeEntriesLayout pairs that result with the latest
        /// layout and trims the earlier of two overlapping entries.
        /// </summary>
        public ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeFirstTimeEntryStopCommand { get; }

        /// <summary>
        /// Identity command like ChangeFirstTimeEntryStopCommand. Its result moves the later
        /// overlapping entry's start.
        /// </summary>
        public ReactiveCommand<TimeEntryBlockViewModel, TimeEntryBlockViewModel> ChangeLastTimeEntryStartCommand { get; }

        public RelayCommand<ExternalCalendarEventBlockViewModel> StartTimeEntryFromCalendarEventCommand { get; }

        public RelayCommand<ExternalCalendarEventBlockViewModel> CreateTimeEntryFromCalendarEventCommand { get; }
        
        /// <summary>
        /// Shares its handler with CreateTimeEntryFromCalendarEventCommand; only the start origin
        /// passed to creation differs.
        /// </summary>
        public RelayCommand<ExternalCalendarEventBlockViewModel> DropCalendarEventCommand { get; }

        /// <summary>
        /// Both suggestion commands ignore blocks whose entry is not a TimeEntrySuggestion.
        /// </summary>
        public RelayCommand<TimeEntryBlockViewModel> AcceptTimeEntrySuggestionCommand { get; }

        public RelayCommand<TimeEntryBlockViewModel> DismissTimeEntrySuggestionCommand { get; }

        /// <summary>
        /// Neither zoom command changes the view directly. Each saves a new level, and the
        /// preference stream then updates zoomLevel.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ZoomInCommand { get; }

        public ReactiveCommand<Unit, Unit> ZoomOutCommand { get; }

        public ReactiveCommand<Unit, Unit> OpenExternalCalendarSettings { get; }
        
        public Relay<bool> ReportCalendarSettingsOpenOrClosed { get; }

        /// <summary>
        /// Bound to the view's layout. Recomputed from the highest block column index on the main
        /// scheduler.
        /// </summary>
        [Reactive]
        public int TimeEntriesColumnsCount { get; set; } = 1;

        [Reactive]
        public int CalendarEventsColumnsCount { get; set; } = 1;

        /// <summary>
        /// Two-way with the CalendarSnapInitialLocation preference, using the same echo filter as
        /// SyncActivityTimelineEvents.
        /// </summary>
        [Reactive]
        public SnapTime SnapInitialLocation { get; set; }

        [Reactive]
        public SnapTime SnapDuration { get; set; }

        /// <summary>
        /// Built once in the constructor from the SnapTime enum, so any added enum value appears
        /// automatically.
        /// </summary>
        public SnapTimeViewModel[] AvailableSnapTimeViewModels { get; }

        /// <summary>
        /// Read-only view of hourHeight, which follows zoomLevel.
        /// </summary>
        public IObservable<double> HourHeight { get; }

        public DragToCreateTimeEntryBehavior DragToCreateTimeEntry { get; private set; }

        /// <summary>
        /// Reset to null by the constructor each time SelectedDate emits.
        /// </summary>
        public BehaviorRelay<double?> LastVerticalOffset { get; }
        
        /// <summary>
        /// Only its emissions matter. Each one recomputes the closest-entry offset; its value is
        /// ignored.
        /// </summary>
        public BehaviorRelay<bool> MidnightPassedSinceLastActivation { get; }

        /// <summary>
        /// Each emission starts a pull of the external calendars through pullExternalCalendars.
        /// </summary>
        public BehaviorRelay ExternalCalendarsPullTrigger { get; }
        
        public IObservable<ExternalCalendarPullFailure?> ExternalCalendarPullFailureReceived { get; }
        
        /// <summary>
        /// Passed straight through from the calendar onboarding flow.
        /// </summary>
        public IObservable<bool> ShowExternalCalendarHint { get; private set; }
        
        public ReactiveCommand<Unit, Unit> SkipExternalCalendarHint { get; private set; }
        
        public IObservable<bool> ShowTimelineActivityHint { get; private set; }

        public ReactiveCommand<Unit, Unit> SkipTimelineActivityHint { get; private set; }
        
        public ReactiveCommand<Unit, Unit> DismissCalendarOnboarding { get; private set; }

        public bool IsHidden => false;

        /// <summary>
        /// Takes all collaborators and wires every subject, command and subscription immediately.
        /// The order of the steps below matters; the later comments say where.
        /// </summary>
        public CalendarViewModel(
            IInteractorFactory interactorFactory,
            ITimeService timeService,
            IOnboardingService onboardingService,
            IDesktopShortcutsService desktopShortcutsService,
            IPomodoroTimerService pomodoroTimerService,
            IRootViewModel rootViewModel,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            ISetupAssistantService setupAssistantService,
            ITimeEntrySuggestionsService timeEntrySuggestionService)
        {
            // Every dependency is checked before any is stored or subscribed, so a missing one
            // stops construction before any stream starts.
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));
            Ensure.Argument.IsNotNull(desktopShortcutsService, nameof(desktopShortcutsService));
            Ensure.Argument.IsNotNull(pomodoroTimerService, nameof(pomodoroTimerService));
            Ensure.Argument.IsNotNull(onboardingService, nameof(onboardingService));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(setupAssistantService, nameof(setupAssistantService));
            Ensure.Argument.IsNotNull(timeEntrySuggestionService, nameof(timeEntrySuggestionService));

            this.interactorFactory = interactorFactory;
            this.timeService = timeService;
            this.desktopShortcutsService = desktopShortcutsService;
            this.onboardingService = onboardingService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.rootViewModel = rootViewModel;
            this.schedulerProvider = schedulerProvider;
            this.timeEntrySuggestionService = timeEntrySuggestionService;

            // Collects the subscriptions created here and in the setup methods that receive it.
            var disposeBag = new CompositeDisposable();

            // The relays are created before any stream uses them. SelectedDate's subscriber below
            // and the layout streams read them.
            LastVerticalOffset = new BehaviorRelay<double?>();
            MidnightPassedSinceLastActivation = new BehaviorRelay<bool>();
            ExternalCalendarsPullTrigger = new BehaviorRelay();
            RecordActivity = new Subject<bool>();

            // Seeded with local midnight of today, so the day-range filters in this class compare
            // against local times.
            SelectedDate = new BehaviorRelay<DateTime>(
                timeService.CurrentDateTime.LocalDateTime.Date,
                this.timeService.MidnightObservable.Select(midnight => midnight.DateTime));

            // Mirrors the pomodoro state into a subject with a current value, which
            // removeTimeEntry reads synchronously.
            this.pomodoroTimerService.IsRunning.Subscribe(isPomodoroRunning);
            
            // Emits the current user and each later change; beginningOfWeek and defaultWorkspaceId
            // both derive from it.
            var currentUser = this.interactorFactory.User
                .ObserveChanges()
                .Execute();

            // Falls back to Monday when there is no user.
            beginningOfWeek = currentUser
                .Select(user => user?.BeginningOfWeek ?? DayOfWeek.Monday);

            // Only a user with a default workspace id pushes a value, so defaultWorkspaceId stays
            // empty until one exists.
            currentUser
                .Select(user => user.DefaultWorkspaceId).WhereHasValue().Subscribe(defaultWorkspaceId.OnNext)
                .DisposeWith(disposeBag);

            // The single preferences stream that every preference-driven binding below selects
            // from.
            this.preferences = this.interactorFactory.Preferences.Observe().Execute();

            preferences
                .Select(p => p.DurationFormat)
                .Subscribe(durationFormat)
                .DisposeWith(disposeBag);

            // The edit and split interactions come from rootViewModel; the other four are
            // constructed here.
            OpenEditDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();
            DeleteTimeEntryDialog = new DeleteTimeEntryDialogInteraction();
            FavoriteAlreadyExistsDialog = new FavoriteAlreadyExistsDialogInteraction();
            FavoriteMissingDescriptionAndProjectDialog = new FavoriteMissingDescriptionAndProjectDialogInteraction();
            OpenSplitDialog = rootViewModel.CreateInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput>();
            SplitTimeEntryRestrictionDialog = new SplitTimeEntryRestrictionDialogInteraction();

            // The subjects are exposed only as observables, so views can read but not push values.
            TimelineItems = timelineItems.AsObservable();
            TotalTimeTrackedSelectedDay = totalTimeTrackedSelectedDay.AsObservable();
            TotalTimeTrackedSelectedWeek = totalTimeTrackedSelectedWeek.AsObservable();
            SelectedDayLabel = selectedDayLabel.AsObservable();
            SelectedWeekLabel = selectedWeekLabel.AsObservable();
            HourHeight = hourHeight.AsObservable();
            ExternalCalendarIntegrations = externalCalendarIntegrations.AsObservable();
            FirstTimeEntryOffsetForSelectedDate = firstTimeEntryOffsetForSelectedDate.AsObservable();
            ClosestTimeEntryOffsetForCurrentTime = closestTimeEntryOffsetForCurrentTime.AsObservable();

            // Compared with the clock when a date is emitted. It is not re-evaluated on its own
            // when the clock passes midnight.
            IsTodaySelected = SelectedDate
                .Select(date => timeService.CurrentDateTime.LocalDateTime.Date == date.Date);

            // Every date change resets LastVerticalOffset to null.
            SelectedDate
                .Subscribe(_ => LastVerticalOffset.Accept(null))
                .DisposeWith(disposeBag);
            
            // All commands must exist before the setup calls below. The block and event factories
            // capture them, and TimeEntryBlockViewModelCommands would otherwise hold nulls.
            openEditDialogCommand = ReactiveCommand.CreateFromTask<EditTimeEntryDialogViewModelInput>(openEditView);

            // Each RelayCommand wraps a private handler. The handlers for blocks look up what they
            // need on the block itself.
            RemoveTimeEntryCommand =
                new RelayCommand<TimeEntryBlockViewModel>(removeTimeEntry);

            ContinueTimeEntryCommand =
                new RelayCommand<TimeEntryBlockViewModel>(continueTimeEntry);

            StartTimeEntryFromEndCommand =
                new RelayCommand<TimeEntryBlockViewModel>(startTimeEntryFromEnd);

            CreateTimeEntryFromEndCommand =
                new RelayCommand<TimeEntryBlockViewModel>(createTimeEntryFromEnd);

            SplitTimeEntryCommand =
                new RelayCommand<TimeEntryBlockViewModel>(splitTimeEntry);

            PinAsFavoriteCommand = ReactiveCommand.CreateFromTask<TimeEntryBlockViewModel>(pinAsFavorite);
            
            // Identity projection; the work happens in the WithLatestFrom subscriptions in
            // setupTimeEntriesLayout.
            ChangeFirstTimeEntryStopCommand = ReactiveCommand.Create<TimeEntryBlockViewModel, TimeEntryBlockViewModel>(vm => vm);

            ChangeLastTimeEntryStartCommand = ReactiveCommand.Create<TimeEntryBlockViewModel, TimeEntryBlockViewModel>(vm => vm);
            
            StartTimeEntryFromCalendarEventCommand =
                new RelayCommand<ExternalCalendarEventBlockViewModel>(startTimeEntryFromExternalCalendarEvent);
            
            // Copies the event into a stopped entry with the event's span; see
            // createTimeEntryFromExternalCalendarEvent.
            CreateTimeEntryFromCalendarEventCommand =
                new RelayCommand<ExternalCalendarEventBlockViewModel>(
                    vm => createTimeEntryFromExternalCalendarEvent(
                        vm,
                        TimeEntryStartOrigin.CalendarContextMenuCopyExternalCalendarEvent));

            DropCalendarEventCommand =
                new RelayCommand<ExternalCalendarEventBlockViewModel>(
                    vm => createTimeEntryFromExternalCalendarEvent(
                        vm,
                        TimeEntryStartOrigin.CalendarCreateTimeEntryByDragDropExternalCalendarEvent));

            // Accept and dismiss share processTimeEntrySuggestionResult and differ only in the
            // boolean sent.
            AcceptTimeEntrySuggestionCommand = new RelayCommand<TimeEntryBlockViewModel>(acceptTimeEntrySuggestion);
            DismissTimeEntrySuggestionCommand = new RelayCommand<TimeEntryBlockViewModel>(dismissTimeEntrySuggestion);
            
            // Runs synchronously through the desktop shortcuts service.
            CreateDesktopShortcutCommand = new RelayCommand<TimeEntryBlockViewModel>(createDesktopShortcut);

            // Created from tasks, so each execution waits for the preference update to finish.
            ZoomInCommand = ReactiveCommand.CreateFromTask(zoomIn);
            ZoomOutCommand = ReactiveCommand.CreateFromTask(zoomOut);
            
            // Opens the settings in the system browser after fetching an authenticated URL.
            OpenExternalCalendarSettings = ReactiveCommand.CreateFromTask(openExternalCalendarSettings);
            ReportCalendarSettingsOpenOrClosed = new Relay<bool>();

            // Both hint streams come unchanged from the calendar onboarding flow; the skip
            // commands below close them step by step.
            ShowExternalCalendarHint = onboardingService.CalendarOnboarding.ShowExternalCalendarHint;
            
            SkipExternalCalendarHint = ReactiveCommand.CreateFromTask(skipExternalCalendarHint);

            ShowTimelineActivityHint = onboardingService.CalendarOnboarding.ShowTimelineActivityHint;

            SkipTimelineActivityHint = ReactiveCommand.CreateFromTask(skipTimelineActivityHint);

            // Dismisses the whole calendar onboarding flow, not a single step.
            DismissCalendarOnboarding = ReactiveCommand.CreateFromTask(dismissCalendarOnboarding);
            
            // One entry per SnapTime value, in declaration order.
            AvailableSnapTimeViewModels = Enum.GetValues(typeof(SnapTime)).Cast<SnapTime>().Select(snapTime => new SnapTimeViewModel(snapTime)).ToArray();

            // setupZoomLevel connects the stored zoom to zoomLevel and hourHeight, which the
            // timeline labels, the current-time line and both layouts then combine.
            setupZoomLevel(disposeBag);
            setupTimelineItems(disposeBag);
            // setupCurrentTimeLine has to run before setupTimeEntriesLayout, because the
            // closest-entry and gap streams combine CurrentTimeOffset. If the property were still
            // null at that point, CombineLatest would throw.
            setupCurrentTimeLine();
            // Runs after the commands exist because setupTimeEntriesLayout and
            // setupExternalCalendar hand those commands to their block factories.
            setupActivityRecording(disposeBag);
            setupTimeEntriesLayout(disposeBag);
            setupExternalCalendar(disposeBag);

            // Dragging over empty hours creates an entry there and opens it in the editor.
            DragToCreateTimeEntry = new DragToCreateTimeEntryBehavior(
                input => openEditDialogCommand.Execute(input).Subscribe(),
                createTimeEntry,
                hourHeight,
                preferences,
                defaultWorkspaceId.Select(observeHideStartAndEndTimesPreference).Switch(),
                disposeBag);

            // The activity timeline's edit callback goes through the same openEditDialogCommand as
            // calendar blocks.
            ActivityTimelineViewModel = rootViewModel.Load<ActivityTimelineViewModel, ActivityTimelineViewModel.Input>(
                new ActivityTimelineViewModel.Input(HourHeight, SelectedDate, input => openEditDialogCommand.Execute(input).Subscribe()));

            // The week label is recomputed when the date, the first day of the week or preferences
            // change. The current time is read at each emission and passed to the formatter.
            SelectedDate
                .CombineLatest(beginningOfWeek, preferences, (date, beginningOfWeek, preferences) =>
                    date.ToFormattedWeekString(timeService.CurrentDateTime.DateTime, beginningOfWeek, preferences.DateFormat))
                .Subscribe(selectedWeekLabel)
                .DisposeWith(disposeBag);

            // The day label follows the same pattern without the first day of the week.
            SelectedDate
                .CombineLatest(preferences, (date, preferences) =>
                    date.ToFormattedDayString(timeService.CurrentDateTime.DateTime, preferences.DateFormat))
                .Subscribe(selectedDayLabel)
                .DisposeWith(disposeBag);

            // Marshalled to the main scheduler because the property is bound to the view.
            preferences.Select(p => p.ActivityTimelineSettings.SyncEvents)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(syncEvents => SyncActivityTimelineEvents = syncEvents)
                .DisposeWith(disposeBag);

            // Two-way binding with preferences. The stream above copies the stored value into the
            // property, and this filter drops any value that already equals the stored preference.
            // That echo is never written back, so the two sides cannot loop.
            this.ObservePropertyValue(vm => vm.SyncActivityTimelineEvents)
                .WhereLatestFrom(preferences, (syncEvents, p) => syncEvents != p.ActivityTimelineSettings.SyncEvents)
                .Subscribe(value => updateActivityTimelineSettings(value))
                .DisposeWith(disposeBag);

            // Copies the stored snap start into the bound property.
            preferences.Select(p => p.CalendarSnapInitialLocation)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(snapInitialLocation => SnapInitialLocation = snapInitialLocation)
                .DisposeWith(disposeBag);

            // Saves a changed snap start only when it differs from the stored one, so the copy
            // above is not written back.
            this.ObservePropertyValue(vm => vm.SnapInitialLocation)
                .WhereLatestFrom(preferences, (snapTime, p) => snapTime != p.CalendarSnapInitialLocation)
                .Subscribe(value => updateSnapInitialLocation(value))
                .DisposeWith(disposeBag);

            // Same pattern for the snap duration.
            preferences.Select(p => p.CalendarSnapDuration)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(snapDuration => SnapDuration = snapDuration)
                .DisposeWith(disposeBag);

            // Echo filter for SnapDuration; see SyncActivityTimelineEvents.
            this.ObservePropertyValue(vm => vm.SnapDuration)
                .WhereLatestFrom(preferences, (snapTime, p) => snapTime != p.CalendarSnapDuration)
                .Subscribe(value => updateSnapDuration(value))
                .DisposeWith(disposeBag);

            // Converts the input-mode preference to a flag, which setupGaps uses when it generates
            // gaps.
            preferences.Select(p => p.TimeEntryStartStopInputMode)
                .Subscribe(inputMode => isManualMode.OnNext(inputMode == TimeEntryStartStopInputMode.Manual))
                .DisposeWith(disposeBag);

            // Runs last, so the setup assistant can be loaded after the rest of the view model is
            // wired.
            conditionallyConfigureSetupAssistant(setupAssistantService, disposeBag);
        }

        /// <summary>
        /// Called from the SnapInitialLocation echo filter; it sends a DTO with only that field
        /// set.
        /// </summary>
        private async Task updateSnapInitialLocation(SnapTime snapTime)
        {
            await updatePreferences(p => p.CalendarSnapInitialLocation = snapTime);
        }
        
        private async Task updateSnapDuration(SnapTime snapTime)
        {
            await updatePreferences(p => p.CalendarSnapDuration = snapTime);
        }
        
        /// <summary>
        /// Each caller sets a single field on a fresh DTO before it is sent.
        /// </summary>
        private async Task updatePreferences(Action<EditPreferencesDto> set)
        {
            // A new DTO per call, so one setting change never carries another field's value.
            var dto = new EditPreferencesDto();
            set(dto);
            await interactorFactory.Preferences.Update(dto).Execute();
        }

        /// <summary>
        /// Handler of openEditDialogCommand. It finishes once the dialog interaction is handled, or
        /// at once when the dialog is skipped.
        /// </summary>
        private async Task openEditView(EditTimeEntryDialogViewModelInput input)
        {
            // The edit dialog is skipped only for a running pomodoro entry. Stopped pomodoro
            // entries and running regular entries still open it.
            if (!input.TimeEntryToEdit.IsRunning || !input.TimeEntryToEdit.IsPomodoroTimeEntry())
            {
                await OpenEditDialog.Handle(input);
            }
        }

        /// <summary>
        /// Called only from the SyncActivityTimelineEvents echo filter.
        /// </summary>
        private async Task updateActivityTimelineSettings(bool syncEvents)
        {
            await interactorFactory.Preferences.Update(new EditPreferencesDto()
            {
                ActivityTimelineSyncEvents = syncEvents
            }).Execute();
        }

        /// <summary>
        /// Wires the events pipeline: the show-events preference, the pull trigger, the
        /// integrations, and then events filtered for the day, laid out as blocks, diffed into a
        /// keyed cache and bound on the main scheduler.
        /// </summary>
        private void setupExternalCalendar(CompositeDisposable disposable)
        {
            // Copies the stored flag into the bound property on the main scheduler.
            preferences.Select(p => p.ShowEventsInCalendar)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(showEvents => ShowCalendarEvents = showEvents)
                .DisposeWith(disposable);

            // Same echo filter as for SyncActivityTimelineEvents: only a value that differs from
            // the stored one is saved.
            this.ObservePropertyValue(vm => vm.ShowCalendarEvents)
                .WhereLatestFrom(preferences, (showEvents, p) => showEvents != p.ShowEventsInCalendar)
                .Subscribe(value => updateShowEventsInCalendar(value))
                .DisposeWith(disposable);
                
            // Each trigger emission starts a pull through pullExternalCalendars.
            ExternalCalendarsPullTrigger.Subscribe(pullExternalCalendars)
                .DisposeWith(disposable);
            
            // The view reads the integration list through ExternalCalendarIntegrations.
            interactorFactory
                .ExternalCalendar
                .ObserveExternalCalendarIntegrations()
                .Execute()
                .Subscribe(externalCalendarIntegrations)
                .DisposeWith(disposable);

            var externalCalendarEventsObservable = interactorFactory.ExternalCalendar.ObserveExternalCalendarEvents().Execute();

            // Emits whenever the show flag, the event list or the date changes. With the flag off,
            // an empty collection is still emitted, which clears the blocks.
            var collectionForDate = this.WhenAnyValue(vm => vm.ShowCalendarEvents).CombineLatest(externalCalendarEventsObservable,
                    SelectedDate, toEventsForDateCollection);

            // Shared so that the cache diff and the column count use one placement result per
            // emission.
            var collections = collectionForDate
                .CombineLatest(preferences, hourHeight, convertExternalCalendarEventsToBlocks)
                .Share();

            // Keyed by the event id, so an event that keeps its id keeps its place in the bound
            // collection.
            var sourceCache = new SourceCache<ExternalCalendarEventBlockViewModel, long>(e => e.Event.Id);
            collections
                .Select(collection => collection.EventBlocks)
                .Subscribe(eventBlocks => editSourceCacheDifferences(sourceCache, eventBlocks))
                .DisposeWith(disposable);

            // The bound collection is changed only on the main scheduler, where the view reads it.
            sourceCache.Connect()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Bind(out externalCalendarEvents)
                .Subscribe()
                .DisposeWith(disposable);

            // ColumnIndex is zero-based, so the count is the highest index plus one: indexes 0, 1
            // and 2 give 3. With no events the count is 1.
            collections
                .Select(collection => collection.EventBlocks)
                .Select(blocks => blocks.Select(b => b.ColumnIndex).DefaultIfEmpty(0).Max() + 1)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(columnsCount => CalendarEventsColumnsCount = columnsCount)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Builds a new factory for each emission, so blocks use the current hour height and
        /// preferences and get the two event commands.
        /// </summary>
        private ExternalCalendarEventBlocksForDateCollection convertExternalCalendarEventsToBlocks(
            ExternalCalendarEventsForDateCollection collection,
            Preferences preferences,
            double hourHeight)
        {
            var factory = new ExternalCalendarEventBlockFactory(
                hourHeight,
                timeService,
                preferences,
                StartTimeEntryFromCalendarEventCommand,
                CreateTimeEntryFromCalendarEventCommand
            );
            return ExternalCalendarEventsBlocksPlacement.ConvertEventsToBlocks(collection, factory);
        }

        /// <summary>
        /// Called only from the ShowCalendarEvents echo filter.
        /// </summary>
        private async Task updateShowEventsInCalendar(bool showEvents)
        {
            await interactorFactory.Preferences.Update(new EditPreferencesDto()
            {
                ShowEventsInCalendar = showEvents
            }).Execute();
        }
        
        /// <summary>
        /// The pull is started with false for its single flag.
        /// </summary>
        private Task pullExternalCalendars() =>
            interactorFactory.ExternalCalendar.PullExternalCalendars(false).Execute();

        /// <summary>
        /// The stored preference is the source of truth for zoom; the zoom commands only write to
        /// it.
        /// </summary>
        private void setupZoomLevel(CompositeDisposable disposable)
        {
            // zoomLevel follows the stored preference. DistinctUntilChanged keeps unrelated
            // preference changes from rebuilding the hour height and the timeline labels.
            preferences
                .Select(p => p.CalendarZoomLevel)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(zoomLevel)
                .DisposeWith(disposable);

            // Each zoom level maps to one hour height, which HourHeight and every layout stream
            // then use.
            zoomLevel
                .Select(Extensions.CalendarZoomLevelExtensions.ToHourHeight)
                .Subscribe(hourHeight)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Computes the next level from the value now shown, not the saved one.
        /// </summary>
        private async Task zoomIn()
        {
            var nextZoomLevel = zoomLevel.Value.ZoomIn();
            await saveZoomLevelSetting(nextZoomLevel);
        }

        private async Task zoomOut()
        {
            var nextZoomLevel = zoomLevel.Value.ZoomOut();
            await saveZoomLevelSetting(nextZoomLevel);
        }

        /// <summary>
        /// Shared by zoomIn and zoomOut.
        /// </summary>
        private async Task saveZoomLevelSetting(CalendarZoomLevel nextZoomLevel)
        {
            // ZoomIn and ZoomOut return the same level at the ends of the range, and nothing is
            // written then. The shown zoom changes only when the saved preference comes back
            // through setupZoomLevel.
            if (zoomLevel.Value == nextZoomLevel) return;
            await interactorFactory.Preferences.Update(new EditPreferencesDto()
            {
                CalendarZoomLevel = nextZoomLevel
            }).Execute();
        }

        /// <summary>
        /// Keeps RecordActivity and the RecordTimeline preference in step in both directions
        /// without looping.
        /// </summary>
        private void setupActivityRecording(CompositeDisposable disposable)
        {
            // Starts as null. WhereHasValue then keeps anything from being pushed into
            // RecordActivity before the first stored value arrives.
            var recordActivityDb = new BehaviorSubject<bool?>(null);
            // DistinctUntilChanged passes only real changes of RecordTimeline, so unrelated
            // preference updates do not push the same value into RecordActivity again.
            preferences
                .Select(p => p.RecordTimeline)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(v => recordActivityDb.OnNext(v))
                .DisposeWith(disposable);

            recordActivityDb
                .WhereHasValue()
                .Subscribe(RecordActivity.OnNext)
                .DisposeWith(disposable);

            // The stored value reaches RecordActivity through recordActivityDb, and this filter
            // drops that echo. Only a toggle that differs from the stored value is saved. Until
            // preferences load, the stored value is null, so any toggle counts as a change.
            RecordActivity
                .Where(local => local != recordActivityDb.Value)
                .Subscribe(recordTimeline
                    => interactorFactory.Preferences.Update(new EditPreferencesDto
                        { RecordTimeline = recordTimeline }).Execute())
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Builds the time entry pipeline: the week and day totals, the merging of suggestions, the
        /// block layout with its diffed cache, the scroll offsets, the column count, the overlap
        /// commands, the running-duration ticker and finally the gaps.
        /// </summary>
        private void setupTimeEntriesLayout(CompositeDisposable disposable)
        {
            // Emits the full list of entries visible to the user, which both the week total and
            // the day layout read.
            var timeEntriesObservable = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser(true).Execute();

            // Feeds runningTimeEntry, which the required-field check reads synchronously.
            interactorFactory.TimeEntries.ObserveRunningTimeEntry().Execute()
                .Subscribe(runningTimeEntry.OnNext)
                .DisposeWith(disposable);

            // Week total: entries whose local start falls in the week of the selected date are
            // kept and re-emitted every second. Their durations are summed, and a running entry is
            // counted up to now. A stopped 1h entry plus one started 30 minutes ago gives 1:30
            // before formatting.
            timeEntriesObservable
                .CombineLatest(SelectedDate, beginningOfWeek, (timeEntries, selectedDate, beginningOfWeek) =>
                    timeEntries.Where(
                        e =>
                            e.Start.LocalDateTime.IsInWeekOf(selectedDate, beginningOfWeek)
                    )
                )
                .ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.BackgroundScheduler)
                .Select(entries => entries
                    .Sum(timeEntry => timeEntry.TimeSpanDuration() ?? timeService.CurrentDateTime - timeEntry.Start))
                .CombineLatest(
                    preferences,
                    (duration, preferences) => duration.ToFormattedString(preferences.DurationFormat))
                .Subscribe(totalTimeTrackedSelectedWeek)
                .DisposeWith(disposable);

            // Suggestions join the real entries so they get blocks too; only
            // SharedTimeEntrySuggestion items from the service are taken.
            var timeEntriesWithSuggestions = timeEntriesObservable.CombineLatest(
                timeEntrySuggestionService.TimeEntrySuggestions,
                (timeEntries, suggestions) => timeEntries.Concat(suggestions.OfType<SharedTimeEntrySuggestion>()));
            
            // Narrowed to entries overlapping the selected day and sorted by start; see
            // toTimeEntriesForDateCollection.
            var entryCollectionForDate = timeEntriesWithSuggestions
                .CombineLatest(SelectedDate, toTimeEntriesForDateCollection);
            
            // Re-emitted every second, so running blocks and totals grow without a data change.
            var recentlyChangedCollectionForDate = entryCollectionForDate.ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.BackgroundScheduler);

            // Shared so the day total and the block layout use one filtered list per tick.
            var collections = recentlyChangedCollectionForDate.Share();

            // Day total: only non-suggestion entries whose local start date is the selected date
            // count. An entry from 23:00 the previous day to 01:00 is drawn on this day but not
            // counted in its total.
            collections
                .Select(entries => entries.TimeEntries.Where(
                    timeEntry => timeEntry.Start.LocalDateTime.Date == SelectedDate.Value && !(timeEntry is SharedTimeEntrySuggestion)))
                .Select(entries => entries
                    .Sum(timeEntry => timeEntry.TimeSpanDuration() ?? timeService.CurrentDateTime - timeEntry.Start))
                .CombineLatest(
                    preferences,
                    (duration, preferences) => duration.ToFormattedString(preferences.DurationFormat))
                .Subscribe(totalTimeTrackedSelectedDay)
                .DisposeWith(disposable);

            // One bundle of commands passed to every block factory, so all blocks call the same
            // handlers.
            var commands = new TimeEntryBlockViewModelCommands(
                openEditDialogCommand,
                RemoveTimeEntryCommand,
                ContinueTimeEntryCommand,
                StartTimeEntryFromEndCommand,
                CreateTimeEntryFromEndCommand,
                SplitTimeEntryCommand,
                PinAsFavoriteCommand,
                CreateDesktopShortcutCommand,
                ChangeFirstTimeEntryStopCommand,
                ChangeLastTimeEntryStartCommand,
                AcceptTimeEntrySuggestionCommand,
                DismissTimeEntrySuggestionCommand
            );

            // Both feature streams are combined into the layout, so each block knows whether
            // favorites and splitting are available.
            var workspacesWithFavorites = interactorFactory.Workspaces.ObserveWorkspacesWithFeature(Feature.Favorites).Execute();
            var workspacesWithSplitTimeEntry = interactorFactory.Workspaces.ObserveWorkspacesWithFeature(Feature.SplitTimeEntry).Execute();
            // A new factory is built on every emission, so each layout uses the current hour
            // height, preferences and feature-enabled workspaces.
            var visibleTimeEntryBlocks = collections.CombineLatest(preferences, hourHeight, workspacesWithFavorites, workspacesWithSplitTimeEntry,
                (collection, preferences, hourHeight, areFavoritesAvailable, isSplitTimeEntryAvailable) =>
                {
                    // updateTimeEntry is the callback through which blocks save their own edits,
                    // such as resizing or moving.
                    var factory = new TimeEntryBlockFactory(
                        hourHeight,
                        preferences,
                        timeService,
                        commands,
                        updateTimeEntry);
                    // Placement assigns positions and columns, and receives the two feature
                    // streams' values.
                    return TimeEntryBlocksPlacement.ConvertTimeEntriesToBlocks(collection, factory, areFavoritesAvailable, isSplitTimeEntryAvailable);
                })
                .Share();

            // Keyed by TimeEntryId. EditDiff keeps instances the comparer reports as equal, so
            // bound views survive the per-second refresh.
            var sourceCache = new SourceCache<TimeEntryBlockViewModel, long>(te => te.TimeEntryId);
            // Applies only the differences between the new layout and the cached blocks.
            visibleTimeEntryBlocks
                .Select(collection => collection.TimeEntryBlocks)
                .Subscribe(timeEntryBlocks => editSourceCacheDifferences(sourceCache, timeEntryBlocks))
                .DisposeWith(disposable);

            // Bound on the main scheduler, which the view reads and which the ticker below uses.
            sourceCache.Connect()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Bind(out timeEntries)
                .Subscribe()
                .DisposeWith(disposable);

            // The topmost-entry offset is recomputed only for the first value, a change of day or
            // a change of zoom. Per-second re-emissions and edits within the same day leave it
            // unchanged. It is null when the day has no blocks.
            visibleTimeEntryBlocks
                .WhereChanged(change => change.IsInitialValue || change.Old.Date != change.New.Date || change.Old.OneHourHeight != change.New.OneHourHeight)
                .Select(collection => collection.TimeEntryBlocks.ToNullIfEmpty()?.Select(b => b.VerticalOffset).Min())
                .Subscribe(firstTimeEntryOffsetForSelectedDate)
                .DisposeWith(disposable);
            
            // Same day/zoom filter. The nearest offset is also recomputed each minute as
            // CurrentTimeOffset moves, and whenever MidnightPassedSinceLastActivation emits; the
            // relay's value itself is ignored.
            visibleTimeEntryBlocks
                .WhereChanged(change => change.IsInitialValue || change.Old.Date != change.New.Date || change.Old.OneHourHeight != change.New.OneHourHeight)
                .CombineLatest(CurrentTimeOffset, MidnightPassedSinceLastActivation, 
                    (collection, offset, _) => closestTimeEntryVerticalOffset(collection.TimeEntryBlocks, offset))
                .Subscribe(closestTimeEntryOffsetForCurrentTime)
                .DisposeWith(disposable);

            // Highest zero-based index plus one, as for events. With no blocks, -1 + 1 gives 0.
            visibleTimeEntryBlocks
                .Select(collection => collection.TimeEntryBlocks)
                .Select(timeEntries => timeEntries.Select(te => te.ColumnIndex).DefaultIfEmpty(-1).Max() + 1)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(columnsCount => TimeEntriesColumnsCount = columnsCount)
                .DisposeWith(disposable);

            // Pairs each command result with the layout now on screen, so the overlap search runs
            // against visible blocks only.
            ChangeFirstTimeEntryStopCommand.WithLatestFrom(visibleTimeEntryBlocks)
                .Subscribe(changeFirstTimeEntryStop).DisposeWith(disposable);

            // Same pairing for moving the later entry's start.
            ChangeLastTimeEntryStartCommand.WithLatestFrom(visibleTimeEntryBlocks)
                .Subscribe(changeLastTimeEntryStart).DisposeWith(disposable);

            // Advances the first running block's displayed duration by one second per tick on the
            // main scheduler, so the clock moves without rebuilding the layout. Skip(1) drops the
            // first emission, so a block is not bumped the moment it appears.
            timeEntries
                .ToObservableChangeSet()
                .ToCollection()
                .Select(blocks => blocks.FirstOrDefault(te => te.IsRunning))
                .WhereNotNull()
                .ReemitEvery(TimeSpan.FromSeconds(1), schedulerProvider.MainScheduler)
                .Skip(1)
                .Subscribe(block => block.Duration.Accept(block.Duration.Value + TimeSpan.FromSeconds(1)))
                .DisposeWith(disposable);

            // The cache is disposed with the other subscriptions in the same bag.
            sourceCache.DisposeWith(disposable);
            
            // Runs last because gaps are derived from the shared block layout built above.
            setupGaps(visibleTimeEntryBlocks, disposable);
        }

        private static ClosestTimeEntryOffset closestTimeEntryVerticalOffset(
            ImmutableList<TimeEntryBlockViewModel> blocks, int currentTimeOffset)
        {
            // Picks the block whose top is nearest the current-time line by absolute distance.
            // Ties go to the earlier block in list order, since OrderBy is stable. Example: with
            // tops at 100 and 300 and the line at 220, the result is 300 (distance 80 against
            // 120). With no blocks the entry offset is null, but the current offset is still
            // reported.
            var closestTimeEntryVerticalOffset = blocks
                .ToNullIfEmpty()
                ?.OrderBy(b => Math.Abs(b.VerticalOffset - currentTimeOffset))
                ?.FirstOrDefault()?.VerticalOffset;

            return new ClosestTimeEntryOffset(closestTimeEntryVerticalOffset, currentTimeOffset);
        }

        private static void editSourceCacheDifferences(SourceCache<TimeEntryBlockViewModel, long> sourceCache, IEnumerable<TimeEntryBlockViewModel> timeEntryBlocks)
        {
            sourceCache.EditDiff(timeEntryBlocks, (block1, block2) =>
            {
                // While a block is being dragged it compares as unchanged, so the data re-emitted
                // every second never replaces the instance under the pointer. It is refreshed by
                // the first emission after the drag ends in which it differs.
                if (block1.IsDragged)
                    return true;

                // Outside a drag, the blocks' own Equals decides whether the cached instance is
                // kept or replaced.
                return block1.Equals(block2);
            });
        }

        /// <summary>
        /// Event blocks cannot be dragged, so plain equality decides.
        /// </summary>
        private static void editSourceCacheDifferences(SourceCache<ExternalCalendarEventBlockViewModel, long> sourceCache,
            IEnumerable<ExternalCalendarEventBlockViewModel> eventBlocks)
        {
            sourceCache.EditDiff(eventBlocks, (block1, block2) => block1.Equals(block2));
        }

        private void setupGaps(IObservable<TimeEntryBlocksForDateCollection> timeEntries, CompositeDisposable disposable)
        {
            // An unkeyed list; EditDiff matches gaps by equality.
            var sourceCache = new SourceList<GapViewModel>();
            // Gaps are regenerated whenever the blocks, the current-time line, the zoom or the
            // manual-mode preference change. EditDiff applies only the differences to the list.
            timeEntries.CombineLatest(CurrentTimeOffset, hourHeight, isManualMode,
                    (collection, offset, hourHeight, isManualMode) => GapsPlacement
                        .GenerateGaps(collection,
                            offset,
                            hourHeight,
                            timeService.CurrentDateTime,
                            isManualMode,
                            openEditDialogCommand,
                            createTimeEntry))
                .Subscribe(gaps => sourceCache.EditDiff(gaps)).DisposeWith(disposable);

            // The bound collection is handed to the Gaps property through the callback.
            sourceCache.Connect()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Bind(gaps => Gaps = gaps)
                .Subscribe()
                .DisposeWith(disposable);

            sourceCache.DisposeWith(disposable);
        }

        /// <summary>
        /// Keeps entries overlapping the local day: the stop time, or now for a running entry, is
        /// at or after midnight, and the start is before the next midnight. An entry from 23:00 to
        /// 01:00 therefore appears on both days.
        /// </summary>
        private TimeEntriesForDateCollection toTimeEntriesForDateCollection(
            IEnumerable<TimeEntry> entries,
            DateTime date) =>
            new TimeEntriesForDateCollection(entries
                        .Where(timeEntry =>
                            timeEntry.StopTimeOrNow(() => timeService.CurrentDateTime).ToLocalTime() >= date &&
                            timeEntry.Start.ToLocalTime() < date.AddDays(1))
                        .OrderBy(timeEntry => timeEntry.Start)
                        .AsEnumerable(),
                    date);

        /// <summary>
        /// The showEvents flag filters everything out when false, but the collection still carries
        /// the date.
        /// </summary>
        private ExternalCalendarEventsForDateCollection toEventsForDateCollection(
            bool showEvents,
            ImmutableList<IExternalCalendarEvent> events,
            DateTime date) =>
            new ExternalCalendarEventsForDateCollection(
                events
                    .Where(_ => showEvents)
                    .Where(e => isEventInDateRange(e, date))
                    .OrderBy(e => e.StartTime)
                    .AsEnumerable(),
                    date);

        /// <summary>
        /// Events overlapping the local day are kept. An event ending exactly at this day's
        /// midnight still counts, because the end test uses &gt;=.
        /// </summary>
        private static bool isEventInDateRange(IExternalCalendarEvent @event, DateTime date) =>
            @event.StartTime.ToLocalTime() < date.AddDays(1) &&
            @event.EndTime.ToLocalTime() >= date;

        /// <summary>
        /// Labels are rebuilt when the zoom level or the time-of-day format changes.
        /// </summary>
        private void setupTimelineItems(CompositeDisposable disposable)
        {
            zoomLevel.CombineLatest(
                    preferences.Select(p => p.TimeOfDayFormat),
                    getTimelineItems
                )
                .Subscribe(items => timelineItems.OnNext(items))
                .DisposeWith(disposable);
        }

        private IEnumerable<TimelineItemViewModel> getTimelineItems(
            CalendarZoomLevel zoomLevel, TimeFormat format)
        {
            var items = zoomLevel.ToTimelineItemsCount();
            var minutesPerItem = zoomLevel.ToMinutesPerTimelineItem();
            var itemHeight = zoomLevel.ToTimelineItemHeight();

            // Item i is labelled i × minutesPerItem, so with 30 minutes per item the labels run
            // 0:00, 0:30, 1:00 and so on. Count and height both come from the zoom level.
            return Enumerable
                .Range(0, items)
                .Select(item => TimeSpan.FromMinutes(item * (double)minutesPerItem))
                .Select(item => timelineItemViewModel(item, format, itemHeight));
        }

        private void setupCurrentTimeLine()
        {
            // Emits at once, then every minute, and again whenever hourHeight changes. The line
            // therefore follows both the clock and the zoom.
            CurrentTimeOffset = Observable.Timer(TimeSpan.Zero, TimeSpan.FromMinutes(1D), schedulerProvider.MainScheduler)
                .CombineLatest(hourHeight, (_, height) => height)
                .Select((height) =>
                {
                    // Only the local time of day is used; the date part is dropped before the
                    // height is computed.
                    var currentTime = timeService.CurrentDateTime.ToLocalTime();
                    return currentTime.TimeOfDay.GetHeight(height);
                })
                .ObserveOn(schedulerProvider.MainScheduler);
        }

        /// <summary>
        /// The formatted label and the item height are all a timeline item carries.
        /// </summary>
        private static TimelineItemViewModel timelineItemViewModel(TimeSpan timeSpan, TimeFormat format, double height)
        {
            var formattedTimeOfDay = timeSpan.ToFormattedTimeOfDay(format);
            return new TimelineItemViewModel(height, formattedTimeOfDay);
        }
        
        /// <summary>
        /// Passed to TimeEntryBlockFactory as the save callback and used by the two overlap
        /// handlers. All calendar edits are tagged with the Calendar change origin.
        /// </summary>
        private async Task updateTimeEntry(UpdateTimeEntryDto updateDto, TimeEntryChangeElement element)
        {
            // An update that carries a duration is sent in Duration mode; otherwise it is sent in
            // Timer mode.
            var mode = updateDto.Duration.HasValue ? TimeEntryMode.Stopped : TimeEntryMode.Running;
            await interactorFactory
                .TimeEntries
                .Update(updateDto, TimeEntryChangeOrigin.Calendar, element, mode, true)
                .Execute();
        }

        /// <summary>
        /// The new entry copies the block's span. A block from 10:00 to 10:45 gives a 45-minute
        /// stopped entry titled after the event.
        /// </summary>
        private async Task createTimeEntryFromExternalCalendarEvent(
            ExternalCalendarEventBlockViewModel block,
            TimeEntryStartOrigin origin)
        {
            var description = block.Event.Title;
            var startTime = block.StartTime;
            var duration = block.EndTime - block.StartTime;
            await createTimeEntry(description, startTime, origin, duration);
        }

        /// <summary>
        /// Checks the running entry's required fields first, since starting a new entry would stop
        /// it.
        /// </summary>
        private async Task startTimeEntryFromExternalCalendarEvent(ExternalCalendarEventBlockViewModel block)
        {
            if (await preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields())
                return;

            var description = block.Event.Title;
            // The event's own time is ignored here: the entry starts now with no duration, so it
            // runs.
            var startTime = timeService.CurrentDateTime;
            await createTimeEntry(description, startTime, TimeEntryStartOrigin.CalendarContextMenuStartFromExternalCalendarEvent);
        }

        /// <summary>
        /// Adapts a fixed start time to the overload that computes its start lazily.
        /// </summary>
        private async Task createTimeEntry(string description, DateTimeOffset start, TimeEntryStartOrigin startOrigin, TimeSpan? duration = null)
        {

            await createTimeEntry(() => start, description, duration, startOrigin);
        }

        private async Task<TimeEntry> createTimeEntry(TimeSpan startTimeOffset, TimeSpan? duration, TimeEntryStartOrigin startOrigin)
        {
            // SelectedDate holds local midnight. The offset is added in local time and the result
            // converted to UTC, so an offset of 9:30 gives 09:30 local on the selected day.
            return await createTimeEntry(() => SelectedDate.Value.Add(startTimeOffset).ToUniversalTime(), string.Empty, duration, startOrigin);
        }

        /// <summary>
        /// All creation overloads end here with the current user's default workspace.
        /// </summary>
        private async Task<TimeEntry> createTimeEntry(Func<DateTimeOffset> getStartTime, string description, TimeSpan? duration, TimeEntryStartOrigin startOrigin)
        {
            // Waits for the first default workspace id from the current user. If none has been
            // emitted yet, creation waits instead of failing.
            var workspace = await defaultWorkspaceId.Take(1);

            // The start is computed only after the workspace id is available. For the gap
            // overload, this means SelectedDate is read at this point, not when the gap was
            // clicked.
            var startTime = getStartTime();
            return await interactorFactory.TimeEntries.Create(
                    CreateTimeEntryDto.From(
                        workspaceId: workspace,
                        description: description,
                        start: startTime,
                        duration: duration),
                    startOrigin,
                    false)
                .Execute();
        }

        /// <summary>
        /// The URL is fetched first, so the browser opens an authenticated settings page.
        /// </summary>
        private async Task openExternalCalendarSettings()
        {
            var link = await interactorFactory.ExternalCalendar.GetAuthenticatedSettingsUrl().Execute();
            Browser.OpenUrl(link);
        }

        /// <summary>
        /// Built from the block's display fields; the workspace and organization names are null
        /// when the entry or its workspace is missing.
        /// </summary>
        private void createDesktopShortcut(TimeEntryBlockViewModel block)
        {
            var shortcut = DesktopShortcut.FromTimeEntry(
                block.Description, block.ProjectName, block.TaskName,
                block.ClientName, block.TimeEntry?.Workspace?.Name, block.TimeEntry?.Workspace?.Organization?.Name,
                block.TagNames, block.IsBillable);
            desktopShortcutsService.CreateShortcut(shortcut);
        }

        /// <summary>
        /// Deletes one entry after a confirmation that depends on the pomodoro state.
        /// </summary>
        private async Task removeTimeEntry(TimeEntryBlockViewModel block)
        {
            var idsToBeDeleted = new[] { block.TimeEntryId };
            bool? shouldBeDeleted;
            
            // During a pomodoro, the delete confirmation is replaced by stopping the session. The
            // entry is deleted only if StopSession returns true.
            if (isPomodoroRunning.Value)
            {
                var pomodoroCancelled = await pomodoroTimerService.StopSession(true);
                shouldBeDeleted = pomodoroCancelled;
            }
            else
            {
                shouldBeDeleted = true;
                // Outside a pomodoro, confirmation is asked only when
                // ShouldShowDeleteTimeEntryMessage says so. A null dialog result counts as no.
                if (TimeEntryExtensions.ShouldShowDeleteTimeEntryMessage(block.TimeEntry, new CurrentTimeProvider(() => timeService.CurrentDateTime)))
                {
                    shouldBeDeleted = await DeleteTimeEntryDialog.Handle(idsToBeDeleted.Length);
                }
            }

            // Proceeds only on an explicit true; false or null leaves the entry in place.
            if (shouldBeDeleted.HasValue && shouldBeDeleted.Value)
            {
                // The duration is truncated to whole seconds, so 90.9 seconds becomes 90.
                var duration = (long)block.Duration.Value.TotalSeconds;
                interactorFactory
                    .TimeEntries
                    .Delete(idsToBeDeleted, TimeEntryDeleteOrigin.CalendarContext, duration)
                    .Execute();
            }
        }

        /// <summary>
        /// Continue creates a running entry, so the required-field check on the current running
        /// entry comes first.
        /// </summary>
        private async Task continueTimeEntry(TimeEntryBlockViewModel block)
        {
            if (await preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields())
                return;

            interactorFactory
                .TimeEntries
                .Continue(block.TimeEntryId, ContinueTimeEntryMode.CalendarContextMenuContinue)
                .Execute();
        }

        /// <summary>
        /// Starts a running entry at the block's end, after the same required-field check.
        /// </summary>
        private async Task startTimeEntryFromEnd(TimeEntryBlockViewModel block)
        {
            if (await preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields())
                return;

            createTimeEntryFromBlockEnd(block);
        }

        /// <summary>
        /// Creates a stopped one-hour entry from the block's end. This path skips the
        /// required-field check because nothing running is stopped.
        /// </summary>
        private void createTimeEntryFromEnd(TimeEntryBlockViewModel block)
            => createTimeEntryFromBlockEnd(block, TimeSpan.FromHours(1));
        
        /// <summary>
        /// Returns true after opening the editor when the running entry lacks required fields, and
        /// callers then abort. Returns false when there is no running entry or nothing is missing.
        /// </summary>
        private async Task<bool> preventActionAndOpenInEditorIfRunningTimeEntryHasMissingRequiredFields()
        {
            var timeEntry = runningTimeEntry.Value;

            if (timeEntry != null && timeEntry.IsAnyRequiredFieldMissing())
            {
                // Opens the running entry for editing with the TimerCantBeStopped message, so the
                // user can fill in the missing fields.
                var input = new EditTimeEntryDialogViewModelInput(
                    timeEntry,
                    Array.Empty<long>(),
                    false,
                    EditTimeEntryUiElement.None,
                    EditTimeEntryDialogMode.EditExistingTimeEntry,
                    true,
                    null,
                    true,
                    Resources.TimerCantBeStopped);
                await OpenEditDialog.Handle(input);
                
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Split needs a minimum length, so the duration is checked before any dialog opens.
        /// </summary>
        private async Task splitTimeEntry(TimeEntryBlockViewModel block)
        {
            var duration = block.TimeEntry.GetOrCalculateDuration(timeService.CurrentDateTime);
            // A running entry is measured up to now. Anything shorter than
            // MinSplitTimeEntryDuration gets the restriction dialog instead of the split dialog.
            if (duration < Constants.MinSplitTimeEntryDuration)
            {
                await SplitTimeEntryRestrictionDialog.Handle();
            }
            else
            {
                var input = new SplitTimeEntryDialogViewModelInput(block.TimeEntry, SplitTimeEntryOrigin.CalendarBlockMenu);
                OpenSplitDialog.Handle(input).Subscribe();
            }
        }
        
        /// <summary>
        /// A successful creation shows nothing; only failures reach the dialog handler.
        /// </summary>
        private async Task pinAsFavorite(TimeEntryBlockViewModel block)
        {
            var favoriteDto = CreateFavoriteDto.FromTimeEntry(block.TimeEntry, FavoriteCreationOrigin.PinAsFavoriteCalendar);
            var result = await interactorFactory.Favorites.Create(favoriteDto).Execute();
            if (result.IsSuccess)
                return;
            
            await handleFavoriteCreationError(result);
        }

        /// <summary>
        /// The dialog's result is returned, but pinAsFavorite does not use it.
        /// </summary>
        private async Task<bool?> handleFavoriteCreationError(Result<Favorite, CreateFavoriteFailure> result)
        {
            var error = result.Error;
            // Only the two known failures show a dialog. Any other failure returns null and shows
            // nothing.
            return error switch
            {
                CreateFavoriteFailure.EmptyFavorite => await FavoriteMissingDescriptionAndProjectDialog.Handle(),
                CreateFavoriteFailure.FavoriteAlreadyExists => await FavoriteAlreadyExistsDialog.Handle(),
                _ => null
            };
        }

        /// <summary>
        /// Shared by the start and create variants; the variants differ only in duration.
        /// </summary>
        private async Task createTimeEntryFromBlockEnd(TimeEntryBlockViewModel block, TimeSpan? duration = null)
        {
            var workspace = await defaultWorkspaceId.Take(1);

            // The new entry starts where the block stops; a running block has no stop, so it
            // starts now. With the one-hour variant, a block stopping at 14:20 yields 14:20 to
            // 15:20. The start variant passes no duration.
            var startTime = block.TimeEntry.StopTime() ?? timeService.CurrentDateTime;
            await interactorFactory
                .TimeEntries
                .Create(
                    CreateTimeEntryDto.From(
                        workspaceId: workspace,
                        description: "",
                        start: startTime,
                        duration: duration),
                    TimeEntryStartOrigin.CalendarContextMenuFromBlockEnd,
                    false
                ).Execute();
        }

        /// <summary>
        /// Moves the later of two overlapping entries so it starts where the earlier one ends.
        /// </summary>
        private void changeLastTimeEntryStart(TimeEntryBlockViewModel block, TimeEntryBlocksForDateCollection collection)
        {
            var overlappingPair = getOverlappingPair(block, collection.TimeEntryBlocks);
            if (overlappingPair == null)
            {
                return;
            }
            var (first, last) = overlappingPair;
            // The earlier entry's end, or now if it is still running, becomes the later entry's
            // new start.
            var firstEnd = first.End ?? timeService.CurrentDateTime;

            UpdateTimeEntryDto updateDto;
            // When the later entry is stopped, its duration is recomputed so its end stays where
            // it was. Example: first ends 10:40 and last runs 10:30 to 11:00, giving a start of
            // 10:40 and a duration of 1200 seconds. For a running entry only the start moves.
            if (last.End is DateTimeOffset lastEnd)
            {
                // When the earlier entry ends after the later one, for example 10:00–12:00 against
                // 10:30–11:00, the span is negative and None is sent instead of a duration.
                var newDuration = getDuration(firstEnd, lastEnd);
                updateDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(
                    new TimeEntryUpdate(
                        StartTime: firstEnd,
                        Duration: newDuration),
                    last.TimeEntry);
            }
            else
            {
                updateDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(
                    new TimeEntryUpdate(
                        StartTime: firstEnd),
                    last.TimeEntry);
            }
            // Tagged as a start-time change.
            updateTimeEntry(updateDto, TimeEntryChangeElement.StartTime);
        }
        
        /// <summary>
        /// Shortens the earlier of two overlapping entries so it stops where the later one starts.
        /// </summary>
        private void changeFirstTimeEntryStop(TimeEntryBlockViewModel block, TimeEntryBlocksForDateCollection collection)
        {
            var overlappingPair = getOverlappingPair(block, collection.TimeEntryBlocks);
            
            if (overlappingPair == null)
            {
                return;
            }

            var (first, last) = overlappingPair;
            // The earlier entry's duration is cut so it stops where the later one starts. Starts
            // at 10:00 and 10:45 give 2700 seconds; fractional seconds are truncated.
            var duration = (long)(last.Start - first.Start).TotalSeconds;
            var updateDto = TimerViewTimeEntryUpdateConverter.ToUpdateTimeEntryDto(
                new TimeEntryUpdate(Duration: (long?)duration),
                first.TimeEntry);
            // Tagged as a stop-time change; the start is untouched.
            updateTimeEntry(updateDto, TimeEntryChangeElement.StopTime);
        }

        private static OverlappingPair getOverlappingPair(
            TimeEntryBlockViewModel block, IEnumerable<TimeEntryBlockViewModel> blocks)
        {
            // Only the first overlapping block in list order is used. With no overlap, null is
            // returned and callers leave both entries unchanged.
            var other = blocks.FirstOrDefault(b => b.IsOverlappingWith(block));
            
            // No other block overlaps, so both overlap handlers return without changes.
            if (other == null)
            {
                return null;
            }

            // Ordered by start. When the starts are equal, the passed block becomes Last.
            return block.Start < other.Start ? new OverlappingPair(block, other) : new OverlappingPair(other, block);
        }

        private static Option<long?> getDuration(DateTimeOffset start, DateTimeOffset end)
        {
            // A negative span becomes Option.None instead of a negative count. Example: start
            // 15:00 and end 14:30 give -1800, which becomes None.
            var duration = (long?)(end - start).TotalSeconds;
            return duration < 0 ? (Option<long?>)Option.None : duration;
        }
        
        /// <summary>
        /// Used with Switch in the constructor, so drag-to-create follows the preference of the
        /// latest default workspace.
        /// </summary>
        private IObservable<bool> observeHideStartAndEndTimesPreference(long id) =>
            interactorFactory
                .Workspaces
                .ObserveHideStartAndEndTimesPreference(id)
                .Execute();

        private Task dismissTimeEntrySuggestion(TimeEntryBlockViewModel viewModel)
            => processTimeEntrySuggestionResult(viewModel, false);

        private Task acceptTimeEntrySuggestion(TimeEntryBlockViewModel viewModel)
            => processTimeEntrySuggestionResult(viewModel, true);

        private async Task processTimeEntrySuggestionResult(
            TimeEntryBlockViewModel viewModel, bool isAccepted)
        {
            // Suggestion blocks carry their suggestion as the block's TimeEntry.
            var entry = viewModel.TimeEntry;
            var suggestion = entry as TimeEntrySuggestion;
            // Only suggestion blocks get a response; regular entries are ignored.
            if (suggestion == null)
                return;

            // The response is saved through the suggestions interactor.
            await interactorFactory.TimeEntrySuggestions.SaveResponse(suggestion, isAccepted).Execute();
        }

        /// <summary>
        /// Casts the calendar onboarding to IOnboardingFlow; an object that does not implement it
        /// throws InvalidCastException here.
        /// </summary>
        private Task skipOnboardingStep(OnboardingElement element) =>
            ((IOnboardingFlow)onboardingService.CalendarOnboarding).SkipStep(element);

        private Task skipExternalCalendarHint() =>
            skipOnboardingStep(OnboardingElement.CalendarSettingsForExternalCalendar);

        private Task skipTimelineActivityHint() =>
            skipOnboardingStep(OnboardingElement.CalendarSettingsForTimelineActivity);

        /// <summary>
        /// Dismisses the flow rather than skipping a single step.
        /// </summary>
        private Task<Unit> dismissCalendarOnboarding() =>
            ((IOnboardingFlow)onboardingService.CalendarOnboarding).DismissFlow();

        private DateTimeOffset getCurrentDateTime() => timeService.CurrentDateTime;

        /// <summary>
        /// Follows the service's active flag for the life of the subscription, loading or clearing
        /// the view model on each change.
        /// </summary>
        private void conditionallyConfigureSetupAssistant(ISetupAssistantService setupAssistantService, CompositeDisposable disposeBag)
        {
            setupAssistantService
                .IsSetupAssistantActive
                .Subscribe(updateSetupAssistantViewModel)
                .DisposeWith(disposeBag);
        }

        /// <summary>
        /// Loads the setup assistant when the flag is true and clears it when false.
        /// </summary>
        private void updateSetupAssistantViewModel(bool isActive)
            => SetupAssistantViewModel = isActive ? rootViewModel.Load<SetupAssistantViewModel>() : null;
        
        /// <summary>
        /// Date and OneHourHeight let subscribers tell a change of day or zoom from a plain data
        /// refresh.
        /// </summary>
        public record TimeEntryBlocksForDateCollection(
            ImmutableList<TimeEntryBlockViewModel> TimeEntryBlocks,
            DateTime Date,
            double OneHourHeight
        );

        /// <summary>
        /// The entries overlapping one local day, with the date they were filtered for.
        /// </summary>
        public record TimeEntriesForDateCollection(
            IEnumerable<TimeEntry> TimeEntries,
            DateTime SelectedDate
        );

        /// <summary>
        /// TimeEntryOffset is null when the day has no blocks; CurrentTimeOffset is always filled.
        /// </summary>
        public record ClosestTimeEntryOffset(double? TimeEntryOffset, double CurrentTimeOffset);
        
        /// <summary>
        /// Date and OneHourHeight mirror TimeEntryBlocksForDateCollection.
        /// </summary>
        public record ExternalCalendarEventBlocksForDateCollection(
            ImmutableList<ExternalCalendarEventBlockViewModel> EventBlocks, 
            DateTime Date,
            double OneHourHeight);

        /// <summary>
        /// Carries the date even when the event list is empty because events are hidden.
        /// </summary>
        public record ExternalCalendarEventsForDateCollection(
            IEnumerable<IExternalCalendarEvent> Events,
            DateTime SelectedDate
        );

        /// <summary>
        /// First starts earlier; on equal starts, the block that was acted on is Last.
        /// </summary>
        public record OverlappingPair(TimeEntryBlockViewModel First, TimeEntryBlockViewModel Last);

        /// <summary>
        /// One entry of the snap-time picker, pairing the enum value with its label.
        /// </summary>
        public record SnapTimeViewModel(SnapTime SnapTime)
        {
            /// <summary>
            /// Any other value shows the no-snapping label.
            /// </summary>
            public string Text => SnapTime switch
            {
                SnapTime.OneMinute => "1 " + Resources.Minute,
                SnapTime.FiveMinutes => "5 " + Resources.Minutes,
                SnapTime.FifteenMinutes => "15 " + Resources.Minutes,
                _ => Resources.NoSnapping,
            };
        }
    }
}
