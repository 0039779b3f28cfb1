/*
 * Backs the preferences window: on activation it subscribes to the stored preferences and the
 * local settings, copies them into bindable reactive properties, builds validation rules and
 * creates the account, calendar, timeline-data and update commands. Save is the write path. It
 * first asks the validation rules to confirm the input and moves focus to the first invalid field.
 * It then writes the proxy and auto-update values to local settings. Finally it compares each
 * bound property with the latest preferences snapshot and sends a single EditPreferencesDto. The
 * preferences subject and the takenHotKeys dictionary are shared by the subscriptions, the
 * validation rules and Save. The view model must be activated before Save runs, because the
 * validation helpers, focus subject and autotracking view model are created during activation.
 * ReportAnalyticsOnSave expects the list of settings groups that Save returns.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Abstractions;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.Models;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Sync;
using Weldeza.Core.Services;
using EntityCreationOrigin = Weldeza.Shared.Models.Analytics.EntityCreationOrigin;
using Resources = Weldeza.Shared.Resources;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.DesktopShortcuts;
using Weldeza.Storage.Settings;
using Weldeza.Networking;
using Weldeza.Shared;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Most wiring lives in the WhenActivated block rather than the constructor. Properties created
    /// there, such as the validation helpers, the commands and the combo box view model, stay null
    /// until the view model is first activated.
    /// </summary>
    public class PreferencesWindowViewModel : ReactiveObject, ILoadableViewModel<PreferencesWindowViewModel.Input>, IValidatableViewModel, IActivatableViewModel, IDisposable
    {
        /// <summary>
        /// A section's value is the index of the tab that holds it.
        /// </summary>
        public enum Section
        {
            /// <summary>
            /// A caller passes one of these values in Input.ScrollToSection. Activation replays it
            /// to ScrollToSection so the view can scroll to that part of the tab.
            /// </summary>
            CalendarIntegration = 2,
            Keyboard = 3,
        }

        /// <summary>
        /// The tab the window opens on; opening on the updates tab also checks for an update.
        /// </summary>
        public enum InitialState
        {
            General = 0,
            /// <summary>
            /// The constructor compares Input.SelectedTabIndex with this value. Opening on tab 7
            /// therefore calls updateService.CheckForUpdates once at construction, and not again on
            /// each activation.
            /// </summary>
            CheckForUpdate = 7,
        }

        /// <summary>
        /// IsSignedIn decides whether the account, calendar and timeline commands are created.
        /// SelectedTabIndex defaults to the first tab. A null ScrollToSection means no scroll
        /// request is pushed.
        /// </summary>
        public record Input(bool IsSignedIn, int SelectedTabIndex = 0, Section? ScrollToSection = null);

        private readonly ILocalSettings localSettings;
        private readonly IAnalyticsService analyticsService;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IInteractorFactory interactorFactory;
        private readonly IDesktopShortcutsService desktopShortcutsService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IUpdateService updateService;
        private readonly ISyncManager syncManager;
        private readonly RootViewModel rootViewModel;

        /// <summary>
        /// Maps each occupied hot key to the description of the shortcut holding it. It is built
        /// from the reserved hot keys, and the three hot key properties then add or release entries
        /// as they change. The validation rules read it to decide whether a key is free and to name
        /// its holder in the error message.
        /// </summary>
        private readonly Dictionary<HotKey, string> takenHotKeys;

        /// <summary>
        /// These hold the clamped copies of the editable Pomodoro intervals and are null until a
        /// value flows in. Save reads them and falls back to the default intervals when they are
        /// null.
        /// </summary>
        private readonly BehaviorSubject<int?> pomodoroFocusInterval = new (null);
        private readonly BehaviorSubject<int?> pomodoroBreakInterval = new (null);
        /// <summary>
        /// Ticks after any of the three global hot keys changes, once takenHotKeys has been
        /// updated. Every hot key rule listens to it, because one key changing can free or occupy
        /// the key another rule is checking. It is seeded with a value so the combined rule streams
        /// can emit as soon as their property does.
        /// </summary>
        private readonly BehaviorSubject<Unit> hotKeyValidation = new (Unit.Default);

        /// <summary>
        /// Created anew on each activation and disposed with it;
        /// checkForValidPreferencesAndFocusInvalidField pushes the field to focus into it.
        /// </summary>
        private Subject<FocusablePreferencesPropertyType> focusOnProperty;
        /// <summary>
        /// A one-item replay subject, so a view that subscribes after activation still receives the
        /// requested section.
        /// </summary>
        private ReplaySubject<Section> scrollToSection;
        private readonly bool isSignedIn;
        /// <summary>
        /// Holds the latest preferences snapshot and starts as null. Activation streams,
        /// initializePreferences and updatePreferences all read from it, and updatePreferences
        /// compares the bound properties against its current value.
        /// </summary>
        private readonly BehaviorSubject<Preferences> preferences = new BehaviorSubject<Preferences>(null);
        /// <summary>
        /// Mirrors RecordActivity so that Save can read the current toggle synchronously through
        /// Value.
        /// </summary>
        private BehaviorSubject<bool> recordActivity { get; } = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Tracks the timer service's running flag for ConfirmPomodoroStopIfNeeded; false until the
        /// service reports.
        /// </summary>
        private readonly BehaviorSubject<bool> isPomodoroRunning = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Fed only while signed in, so for a signed-out window HasExternalCalendarConnections
        /// never emits.
        /// </summary>
        private ReplaySubject<bool> hasExternalCalendarConnections;


        /// <summary>
        /// The account flows await these interactions through Handle. For the logout confirmation a
        /// null result means cancelled, true means sync first and false means sign out anyway.
        /// </summary>
        public LogoutConfirmationDialogInteraction LogoutConfirmationDialog { get; } = new LogoutConfirmationDialogInteraction();
        public CloseAccountDialogInteraction CloseAccountDialog { get; } = new CloseAccountDialogInteraction();
        public DeleteAllTimelineDataDialogInteraction DeleteTimelineDataDialog { get; } = new DeleteAllTimelineDataDialogInteraction();
        public DeleteAllTimelineDataResultDialogInteraction TimelineDataDeletionResultDialog { get; } = new DeleteAllTimelineDataResultDialogInteraction();
        public PomodoroStopConfirmationDialogInteraction PomodoroStopConfirmationDialog { get; } = new PomodoroStopConfirmationDialogInteraction();

        /// <summary>
        /// Activating through this runs the WhenActivated block; deactivating disposes everything
        /// added to its disposable.
        /// </summary>
        public ViewModelActivator Activator { get; } = new ViewModelActivator();
        /// <summary>
        /// Collects every rule added in initializeValidation, so the view can show their combined
        /// state.
        /// </summary>
        public ValidationContext ValidationContext { get; } = new ValidationContext();


        public IPathProvider PathProvider { get; }

        public string UserEmail { get; private set; }

        public string UserFullName { get; private set; }

        /// <summary>
        /// Set once in the constructor as the semantic version followed by a space and the process
        /// bitness.
        /// </summary>
        public string VersionText { get; private set; }

        /// <summary>
        /// Turns every update status into the text shown next to the version, delivered on the main
        /// scheduler for binding.
        /// </summary>
        public IObservable<string> LatestVersionText { get; }

        public IObservable<DownloadStatus> UpdateStatus { get; }

        /// <summary>
        /// Plain property with no change notification; its initial value comes from Input and the
        /// view reads or writes it.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        [Reactive]
        public ProxyMethod ProxyMethod { get; set; }

        [Reactive]
        public string ProxyHost { get; set; }

        [Reactive]
        public int ProxyPort { get; set; }

        [Reactive]
        public string ProxyUserName { get; set; }

        [Reactive]
        public string ProxyPassword { get; set; }

        [Reactive]
        public bool IgnoreSSL { get; set; }

        [Reactive]
        public bool ReminderEnabled { get; set; }

        [Reactive]
        public int ReminderInterval { get; set; }

        [Reactive]
        public string ReminderFrom { get; set; }

        [Reactive]
        public string ReminderTo { get; set; }

        /// <summary>
        /// Derived text: ReminderFrom reformatted in the user's time-of-day format whenever either
        /// one changes. Text that does not parse as a time is shown unchanged.
        /// </summary>
        [Reactive]
        public string FormattedReminderFrom { get; private set; }

        [Reactive]
        public string FormattedReminderTo { get; private set; }

        [Reactive]
        public WeekDaysCollection ReminderDays { get; set; }

        /// <summary>
        /// Taken from the current user and falls back to Monday when there is no user.
        /// </summary>
        [Reactive]
        public DayOfWeek BeginningOfWeek { get; private set; }

        [Reactive]
        public ModifyOnStartTimeChange ModifyOnStartTimeChange { get; set; }

        [Reactive]
        public TimeEntryStartStopInputMode TimeEntryStartStopInputMode { get; set; }

        [Reactive]
        public bool IdleDetectionEnabled { get; set; }

        [Reactive]
        public bool StopEntryOnShutdownEnabled { get; set; }

        [Reactive]
        public bool IsSummaryTotalViewVisible  { get; set; }

        [Reactive]
        public bool IsGoalsViewVisible  { get; set; }

        [Reactive]
        public bool KeepWindowOnTop { get; set; }

        [Reactive]
        public bool RunAppOnStartup { get; set; }

        [Reactive]
        public int IdleNotificationInterval { get; set; }

        [Reactive]
        public UiMode UiMode { get; set; }

        [Reactive]
        public TimeEntryDisplayMode TimeEntryDisplayMode { get; set; }

        /// <summary>
        /// Each of the three global hot keys updates takenHotKeys when it changes and is validated
        /// against it, so two shortcuts cannot hold the same key without being flagged.
        /// </summary>
        [Reactive]
        public HotKey StopContinueGlobalHotKey { get; set; }

        [Reactive]
        public HotKey StopStartGlobalHotKey { get; set; }

        [Reactive]
        public HotKey ShowHideGlobalHotKey { get; set; }

        /// <summary>
        /// Filled in asynchronously by updateDefaultProject after a lookup by id, so it can lag
        /// behind the combo box selection for a moment.
        /// </summary>
        [Reactive]
        public Project DefaultProject { get; set; }

        [Reactive]
        public Weldeza.Shared.Models.Task DefaultTask { get; set; }

        [Reactive]
        public bool PomodoroEnabled { get; set; }
        
        /// <summary>
        /// Nullable so an empty input field can be represented. Validation rejects null and values
        /// outside 5 to 120, while Save uses the clamped copy held in pomodoroFocusInterval.
        /// </summary>
        [Reactive]
        public int? PomodoroFocusInterval { get; set; }
        
        [Reactive]
        public int? PomodoroBreakInterval { get; set; }
        
        [Reactive]
        public bool PomodoroCountdownTimerEnabled { get; set; }
        
        [Reactive]
        public bool TrackBreaksAsTimeEntries { get; set; }
        
        [Reactive]
        public bool PomodoroAutoStartFocusSessions { get; set; }
        
        [Reactive]
        public bool PomodoroAutoStartBreaks { get; set; }
        
        [Reactive]
        public bool ShowPomodoroNotifications { get; set; }

        [Reactive]
        public bool PomodoroSoundsEnabled { get; set; }

        [Reactive]
        public string PomodoroFocusSoundName { get; set; }

        [Reactive]
        public StartShortcutMode StartShortcutMode { get; set; }

        [Reactive]
        public bool ProjectShortcutEnabled { get; set; }

        [Reactive]
        public bool TagsShortcutEnabled { get; set; }

        [Reactive]
        public bool SharingShortcutEnabled { get; set; }
        
        [Reactive]
        public bool TimeEntrySuggestionsEnabled { get; set; }

        [Reactive]
        public bool InstallUpdatesAutomatically { get; set; }

        /// <summary>
        /// Created by initializeValidation during activation. The proxy, reminder and hot key
        /// helpers are also disposed when the view model deactivates.
        /// </summary>
        public ValidationHelper ProxyHostValidation { get; private set; }

        public ValidationHelper ReminderFromTimeValidation { get; private set; }

        public ValidationHelper ReminderToTimeValidation { get; private set; }

        public ValidationHelper StopContinueGlobalHotKeyValidation { get; private set; }

        public ValidationHelper StopStartGlobalHotKeyValidation { get; private set; }

        public ValidationHelper ShowHideGlobalHotKeyValidation { get; private set; }
        
        public ValidationHelper PomodoroFocusIntervalValidation { get; private set; }
        
        public ValidationHelper PomodoroBreakIntervalValidation { get; private set; }

        /// <summary>
        /// Emits the first invalid field found when Save refuses to save; it is observed on the
        /// main scheduler so the view can move focus.
        /// </summary>
        public IObservable<FocusablePreferencesPropertyType> FocusOnProperty { get; private set; }

        public IObservable<Section> ScrollToSection { get; private set; }

        public UiModeViewModel[] AvailableUiModeViewModels { get; private set; }

        public StartShortcutModeViewModel[] AvailableStartShortcutModeViewModels { get; private set; }

        public ProjectComboBoxViewModel ProjectComboBoxViewModel { get; private set; }

        public TimeEntryDisplayModeViewModel[] AvailableTimeEntryDisplayModeViewModels { get; private set; }

        public AutotrackingPreferencesViewModel AutotrackingViewModel { get; private set; }

        public RelayCommand<DesktopShortcutType> CreateDesktopShortcut { get; set; }

        public ReactiveCommand<Unit, Unit> OpenExternalAccountSettings { get; private set; }

        /// <summary>
        /// A single-value stream of the sign-in flag from Input; it serves as the can-execute
        /// condition of SignOut.
        /// </summary>
        public IObservable<bool> UserSignedIn { get; private set; }

        public ReactiveCommand<Unit, Unit> SignOut { get; private set; }

        [Reactive]
        public SnapTime SnapInitialLocation { get; set; }

        [Reactive]
        public SnapTime SnapDuration { get; set; }

        public CalendarViewModel.SnapTimeViewModel[] AvailableSnapTimeViewModels { get; private set; }

        /// <summary>
        /// Two-way channel with the view. It first replays the stored RecordTimeline value, and the
        /// view's toggles pushed into it are mirrored into recordActivity for Save.
        /// </summary>
        public ISubject<bool> RecordActivity { get; private set; }

        [Reactive]
        public bool SyncActivityTimelineEvents { get; set; }

        [Reactive]
        public ActivityTimelineGroupingMethod ActivityTimelineGroupingMethod { get; set; }

        [Reactive]
        public ActivityTimelineGroupingInterval ActivityTimelineGroupingInterval { get; set; }

        public ActivityTimelineGroupingIntervalViewModel[] AvailableActivityTimelineGroupingIntervalViewModels { get; private set; }

        public ReactiveCommand<Unit, Unit> OpenExternalCalendarSettings { get; private set; }
        /// <summary>
        /// Yields false when the confirmation is dismissed, and true after the account is closed
        /// and the user is signed out.
        /// </summary>
        public ReactiveCommand<Unit, bool> CloseAccount { get; private set; }
        /// <summary>
        /// Yields whether the deletion succeeded, after the result dialog has been shown in either
        /// case.
        /// </summary>
        public ReactiveCommand<Unit, bool> DeleteAllTimelineData { get; private set; }

        /// <summary>
        /// Enabled only while the update service reports a completed download.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UpdateAndRestart { get; }
        
        public IObservable<bool> HasExternalCalendarConnections { get; private set; }

        /// <summary>
        /// The sound names offered for the focus sound, filled on activation from resource strings.
        /// </summary>
        public string[] AvailablePomodoroSounds { get; private set; }

        /// <summary>
        /// Exposes the stored window state so the view can restore and persist its size and
        /// position.
        /// </summary>
        public ISettingsStorage<WindowStateSettings> PreferencesWindowState { get; }


        /// <summary>
        /// Does only the work that does not need activation: it checks the arguments, stores the
        /// services, builds the version text, sets up the update status streams and creates
        /// UpdateAndRestart. Everything else is deferred to the WhenActivated block.
        /// </summary>
        public PreferencesWindowViewModel(IRootViewModel rootViewModel,
                                          ISchedulerProvider schedulerProvider,
                                          IInteractorFactory interactorFactory,
                                          ILocalSettings localSettings,
                                          IAnalyticsService analyticsService,
                                          IAutotrackingService autotrackingService,
                                          IDesktopShortcutsService desktopShortcutsService,
                                          IUpdateService updateService,
                                          IPathProvider pathProvider,
                                          IPomodoroTimerService pomodoroTimerService,
                                          IPlatformInfo platformInfo,
                                          ISyncManager syncManager,
                                          Input input)
        {
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(localSettings, nameof(localSettings));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(autotrackingService, nameof(autotrackingService));
            Ensure.Argument.IsNotNull(desktopShortcutsService, nameof(desktopShortcutsService));
            Ensure.Argument.IsNotNull(updateService, nameof(updateService));
            Ensure.Argument.IsNotNull(pathProvider, nameof(pathProvider));
            Ensure.Argument.IsNotNull(pomodoroTimerService, nameof(pomodoroTimerService));
            Ensure.Argument.IsNotNull(platformInfo, nameof(platformInfo));

            this.localSettings = localSettings;
            this.analyticsService = analyticsService;
            this.schedulerProvider = schedulerProvider;
            this.interactorFactory = interactorFactory;
            this.desktopShortcutsService = desktopShortcutsService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.updateService = updateService;
            this.syncManager = syncManager;
            // The cast requires the concrete RootViewModel; any other IRootViewModel
            // implementation throws InvalidCastException here.
            this.rootViewModel = (RootViewModel)rootViewModel;
            this.isSignedIn = input.IsSignedIn;
            // Builds a new dictionary from the reserved hot keys, so entries added or removed
            // later in this window do not alter HotKeyManager.ReservedHotKeys itself.
            takenHotKeys = HotKeyManager.ReservedHotKeys.ToDictionary();

            SelectedTabIndex = input.SelectedTabIndex;
            // Opening directly on the update tab starts a check at once, so the status text has
            // something to show.
            if (input.SelectedTabIndex == (int)InitialState.CheckForUpdate) updateService.CheckForUpdates();
            PathProvider = pathProvider;
            PreferencesWindowState = localSettings.PreferencesWindowState;

            VersionText = platformInfo.SemanticVersion + " " + platformInfo.ProcessBitness;

            // Both streams derive from the same update status source. The text and the raw status
            // stay in step, and both are delivered on the main scheduler for binding.
            LatestVersionText = updateService.UpdateStatus
                .Select(getLatestVersionText)
                .ObserveOn(schedulerProvider.MainScheduler);

            UpdateStatus = updateService.UpdateStatus
                .Select(status => status.DownloadStatus)
                .ObserveOn(schedulerProvider.MainScheduler);

            // canUpdate supplies the can-execute stream, so the command is enabled only while a
            // downloaded update is ready.
            UpdateAndRestart = ReactiveCommand.Create(updateService.RestartAndUpdate, canUpdate());

            this.WhenActivated(d =>
            {
                // Pushes every preferences snapshot into the preferences subject, which later
                // streams in this block, initializePreferences and Save read from.
                interactorFactory.Preferences.ObserveChanges().Execute()
                    .ShareReplay(1)
                    .Subscribe(preferences)
                    .DisposeWith(d);

                // Each non-null snapshot reassigns all bound properties on the main scheduler, so
                // a new snapshot replaces any values edited but not yet saved.
                preferences
                    .WhereNotNull()
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Subscribe(initializePreferences)
                    .DisposeWith(d);

                // Loaded on each activation; updatePreferences hands it the change list and DTO so
                // autotracking settings join the same save.
                AutotrackingViewModel = rootViewModel.Load<AutotrackingPreferencesViewModel>();

                // The proxy values are read from local settings once per activation; Save writes
                // them back only when the combined value differs.
                var (
                    proxyMethod,
                    credentials,
                    ignoreSSL
                ) = localSettings.Proxy.CurrentValue;
                ProxyMethod = proxyMethod;
                ProxyHost = credentials.Host;
                ProxyPort = credentials.Port;
                ProxyUserName = credentials.UserName;
                ProxyPassword = credentials.Password;
                IgnoreSSL = ignoreSSL;
                // The reminder fields start empty and are filled when preferences arrive.
                // isReminderTimeValid treats an empty time as valid, so these placeholders do not
                // fail validation.
                ReminderFrom = "";
                ReminderTo = "";
                FormattedReminderFrom = "";
                FormattedReminderTo = "";
                InstallUpdatesAutomatically = localSettings.InstallUpdatesAutomatically.CurrentValue;

                // Each option list holds one view model for every value of its enum, in the enum's
                // declared order.
                AvailableUiModeViewModels = Enum.GetValues<UiMode>().Select(x => new UiModeViewModel(x)).ToArray();

                AvailableTimeEntryDisplayModeViewModels = Enum.GetValues<TimeEntryDisplayMode>()
                    .Select(mode => new TimeEntryDisplayModeViewModel(mode))
                    .ToArray();
                
                AvailableStartShortcutModeViewModels = Enum.GetValues<StartShortcutMode>()
                    .Select(mode => new StartShortcutModeViewModel(mode))
                    .ToArray();

                // Must run here, before the helpers are disposed with the activation disposable
                // further down and before any Save reads their validity.
                initializeValidation();

                // Replaced on each activation because the previous subject was disposed together
                // with the previous activation.
                focusOnProperty = new Subject<FocusablePreferencesPropertyType>();
                FocusOnProperty = focusOnProperty
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .AsObservable();

                scrollToSection = new ReplaySubject<Section>(1);
                ScrollToSection = scrollToSection.ObserveOn(schedulerProvider.MainScheduler);

                // The property pattern unwraps the nullable section, so a scroll request is pushed
                // only when the caller supplied one.
                if (input.ScrollToSection is { } scrollToTabIndex)
                {
                    scrollToSection.OnNext(scrollToTabIndex);
                }

                analyticsService.Track(new ScreenVisitedEvent(AppScreen.Preferences));

                // The combo box lists projects with no "no project" entry beyond the NoWorkspace
                // case. Its selection flows back through ProjectSelected into
                // updateDefaultProject.
                ProjectComboBoxViewModel = rootViewModel.Load<ProjectComboBoxViewModel, ProjectComboBoxViewModel.Input>(
                    new ProjectComboBoxViewModel.Input(
                        EntityCreationOrigin.PreferencesWindow,
                        ProjectDropDownViewModel.ShowNoProjectItemIn.NoWorkspace
                    )
                );

                // A one-item replay subject, so the view gets the last known connection state even
                // when it binds late.
                hasExternalCalendarConnections = new ReplaySubject<bool>(1);
                HasExternalCalendarConnections = hasExternalCalendarConnections.ObserveOn(schedulerProvider.MainScheduler);

                AvailablePomodoroSounds = new [] {
                    Resources.Ticking,
                    Resources.RainOnTrees,
                    Resources.Sea,
                    Resources.Jungle,
                    Resources.Stream,
                    Resources.BrownNoise
                };

                // DistinctUntilChanged keeps user updates that do not touch the week start from
                // reassigning BeginningOfWeek.
                interactorFactory.User.ObserveChanges().Execute()
                    .Select(user => user?.BeginningOfWeek ?? DayOfWeek.Monday)
                    .DistinctUntilChanged()
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Subscribe(dayOfWeek => BeginningOfWeek = dayOfWeek)
                    .DisposeWith(d);

                // Emits only when the time format actually changes, which drives reformatting of
                // the two reminder times below.
                var timeOfDayFormat = preferences
                    .WhereNotNull()
                    .Select(p => p.TimeOfDayFormat)
                    .DistinctUntilChanged();

                // This is needed so that the validation is triggered when the stop timer shortcut is changed.
                this.WhenAnyValue(vm => vm.StopContinueGlobalHotKey)
                    .ObserveUpdates()
                    .Do(update => updateTakenHotKeys(update.Old, update.New, Resources.ContinueStopTimerShortcut))
                    .SelectUnit()
                    .Subscribe(hotKeyValidation)
                    .DisposeWith(d);

                // Same wiring as for the stop-continue key. ObserveUpdates pairs old and new
                // values, so updateTakenHotKeys can release the old key before claiming the new
                // one. The tick then re-runs every hot key rule against the updated dictionary.
                this.WhenAnyValue(vm => vm.StopStartGlobalHotKey)
                    .ObserveUpdates()
                    .Do(update => updateTakenHotKeys(update.Old, update.New, Resources.StartStopTimerShortcut))
                    .SelectUnit()
                    .Subscribe(hotKeyValidation)
                    .DisposeWith(d);

                // Recomputes the displayed start time whenever the raw text or the time format
                // changes. For example, text that is not a time is passed through unchanged by
                // formatTime.
                this.WhenAnyValue(vm => vm.ReminderFrom)
                    .CombineLatest(timeOfDayFormat, formatTime)
                    .Subscribe(formattedTime => FormattedReminderFrom = formattedTime);

                this.WhenAnyValue(vm => vm.ReminderTo)
                    .CombineLatest(timeOfDayFormat, formatTime)
                    .Subscribe(formattedTime => FormattedReminderTo = formattedTime);

                // Third hot key; it uses the show-hide description so its claim in takenHotKeys is
                // distinguished from the two timer shortcuts.
                this.WhenAnyValue(vm => vm.ShowHideGlobalHotKey)
                    .ObserveUpdates()
                    .Do(update => updateTakenHotKeys(update.Old, update.New, Resources.ShowHideAppShortcut))
                    .SelectUnit()
                    .Subscribe(hotKeyValidation)
                    .DisposeWith(d);
                
                // A null selection yields a pair of nulls, which makes updateDefaultProject clear
                // both the default project and the default task.
                ProjectComboBoxViewModel.ProjectSelected
                    .Select(selection => (selection?.Id, selection?.Task?.Id))
                    .Subscribe(updateDefaultProject)
                    .DisposeWith(d);

                // Keeps the clamped interval for Save. With bounds of 5 and 120, an entry of 150
                // becomes 120, 3 becomes 5, and null stays null.
                this.WhenAnyValue(vm => vm.PomodoroFocusInterval)
                    .Select(normalizePomodoroFocusInterval)
                    .Subscribe(pomodoroFocusInterval);

                // Same for the break interval with bounds of 1 and 60, so an entry of 90 is stored
                // as 60.
                this.WhenAnyValue(vm => vm.PomodoroBreakInterval)
                    .Select(normalizePomodoroBreakInterval)
                    .Subscribe(pomodoroBreakInterval);

                CreateDesktopShortcut = new RelayCommand<DesktopShortcutType>(createDesktopShortcut);

                // Fixed for the lifetime of the window, taken from Input rather than observed.
                UserSignedIn = Observable.Return(isSignedIn);

                // Commands created inside this block stay null when the window opens signed out,
                // so bindings to them find no command.
                if (isSignedIn)
                {
                    // Null users are filtered out so the email and full name are only ever set
                    // from a real user.
                    var user = interactorFactory.User.ObserveChanges().Execute()
                        .Where((user) => user != null);

                    user
                        .Subscribe(user => UserEmail = user.Email)
                        .DisposeWith(d);

                    user
                        .Subscribe(user => UserFullName = user.FullName)
                        .DisposeWith(d);

                    OpenExternalAccountSettings =
                        ReactiveCommand.CreateFromTask(openExternalAccountSettings);

                    OpenExternalCalendarSettings =
                        ReactiveCommand.CreateFromTask(openExternalCalendarSettings);

                    CloseAccount = ReactiveCommand.CreateFromTask(closeAccount);

                    DeleteAllTimelineData = ReactiveCommand.CreateFromTask(deleteTimelineData);

                    // Reduces the integration list to whether at least one exists; an empty list
                    // yields false.
                    interactorFactory.ExternalCalendar.ObserveExternalCalendarIntegrations().Execute()
                         .Select(i => i.Any())
                         .Subscribe(hasExternalCalendarConnections)
                         .DisposeWith(d);
                }

                // Created whether or not the user is signed in, but it can execute only when the
                // sign-in flag is true.
                SignOut = ReactiveCommand.CreateFromTask(signOut, UserSignedIn);

                AvailableSnapTimeViewModels = Enum.GetValues<SnapTime>()
                    .Select(snapTime => new CalendarViewModel.SnapTimeViewModel(snapTime))
                    .ToArray();

                // Replays one value so a view that binds late still receives the current recording
                // state.
                RecordActivity = new ReplaySubject<bool>(1);
                // Starts as null so that WhereHasValue holds back RecordActivity until the stored
                // value is known, rather than showing a false placeholder.
                var recordActivityDb = new BehaviorSubject<bool?>(null);

                preferences
                    .WhereNotNull()
                    .Select(p => p.RecordTimeline)
                    .DistinctUntilChanged()
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Subscribe(value => recordActivityDb.OnNext(value))
                    .DisposeWith(d);

                recordActivityDb.WhereHasValue().Subscribe(RecordActivity).DisposeWith(d);

                // Keeps recordActivity in step with both the stored value and any toggles the view
                // pushes into RecordActivity.
                RecordActivity.Subscribe(recordActivity).DisposeWith(d);

                AvailableActivityTimelineGroupingIntervalViewModels = Enum.GetValues<ActivityTimelineGroupingInterval>()
                    .Select(mode => new ActivityTimelineGroupingIntervalViewModel(mode))
                    .ToArray();

                // These helpers are released on deactivation and recreated by initializeValidation
                // on the next activation.
                ProxyHostValidation.DisposeWith(d);
                ReminderFromTimeValidation.DisposeWith(d);
                ReminderToTimeValidation.DisposeWith(d);
                StopContinueGlobalHotKeyValidation.DisposeWith(d);
                StopStartGlobalHotKeyValidation.DisposeWith(d);
                ShowHideGlobalHotKeyValidation.DisposeWith(d);
                focusOnProperty.DisposeWith(d);
                scrollToSection.DisposeWith(d);

                // Keeps the running flag current for the stop confirmation.
                pomodoroTimerService.IsRunning
                    .Subscribe(isPomodoroRunning)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// Copies one preferences snapshot into every bound property. Assigning the hot keys fires
        /// their subscriptions, which register the stored keys in takenHotKeys. Assigning the
        /// reminder texts triggers the formatted copies.
        /// </summary>
        void initializePreferences(Preferences preferences)
        {
            KeepWindowOnTop = preferences.KeepWindowOnTop;
            RunAppOnStartup = preferences.RunAppOnStartup;

            UiMode = preferences.Theme;

            // The reminder period is stored as a TimeOfDayPeriod and is turned into display text
            // by updateReminderFromAndTo, using the current time format.
            var (remindersEnabled, remindersInterval, reminderPeriod, reminderDays) = preferences.ReminderSettings;
            ReminderEnabled = remindersEnabled;
            ReminderInterval = remindersInterval;
            ReminderDays = reminderDays;

            updateReminderFromAndTo(reminderPeriod, preferences.TimeOfDayFormat);

            ModifyOnStartTimeChange = preferences.ModifyOnStartTimeChange;
            TimeEntryStartStopInputMode = preferences.TimeEntryStartStopInputMode;

            var (idleDetectionEnabled, idleNotificationInterval) = preferences.IdleDetectionSettings;
            IdleDetectionEnabled = idleDetectionEnabled;
            IdleNotificationInterval = idleNotificationInterval;

            StopEntryOnShutdownEnabled = preferences.StopEntryOnShutdown;

            IsSummaryTotalViewVisible = preferences.IsSummaryTotalViewVisible;
            IsGoalsViewVisible = preferences.IsGoalsViewVisible;
            // These assignments fire the hot key subscriptions set up during activation, so each
            // stored key is claimed under its shortcut's description.
            StopContinueGlobalHotKey = preferences.StopContinueKeyboardShortcut;
            StopStartGlobalHotKey = preferences.StopStartKeyboardShortcut;
            ShowHideGlobalHotKey = preferences.ShowHideWeldezaKeyboardShortcut;
            ProjectShortcutEnabled = preferences.ProjectShortcutEnabled;
            TagsShortcutEnabled = preferences.TagsShortcutEnabled;
            SharingShortcutEnabled = preferences.SharingShortcutEnabled;
            TimeEntrySuggestionsEnabled = preferences.TimeEntryGhostSuggestionsEnabled;

            TimeEntryDisplayMode = preferences.TimeEntryDisplayMode;
            StartShortcutMode = preferences.StartShortcutMode;

            var (isEnabled,
                focus,
                breaks,
                countdownTimerEnabled,
                trackBreaksAsTimeEntries,
                autoStartFocus,
                autoStartBreak,
                showNotifications,
                soundsEnabled,
                focusSoundName) = preferences.PomodoroSettings;
            // Converted to nullable so they fit the nullable interval properties, which the input
            // field can clear.
            int? focusInterval = focus;
            int? breakInterval = breaks;
            PomodoroEnabled = isEnabled;
            PomodoroFocusInterval = focusInterval;
            PomodoroBreakInterval = breakInterval;
            PomodoroCountdownTimerEnabled = countdownTimerEnabled;
            TrackBreaksAsTimeEntries = trackBreaksAsTimeEntries;
            PomodoroAutoStartFocusSessions = autoStartFocus;
            PomodoroAutoStartBreaks = autoStartBreak;
            ShowPomodoroNotifications = showNotifications;
            PomodoroSoundsEnabled = soundsEnabled;
            PomodoroFocusSoundName = focusSoundName;

            var defaultProjectSettings = preferences.DefaultProjectSettings;
            // updateDefaultProject is started but its Task is not awaited here, so DefaultProject
            // and DefaultTask are set once their lookups finish. The combo box is updated from the
            // ids right away.
            updateDefaultProject(defaultProjectSettings.ProjectId, defaultProjectSettings.TaskId);
            ProjectComboBoxViewModel.UpdateFromProjectOrTaskId(defaultProjectSettings.ProjectId, defaultProjectSettings.TaskId);

            SnapInitialLocation = preferences.CalendarSnapInitialLocation;
            SnapDuration = preferences.CalendarSnapDuration;

            // The grouping method and interval are copied as stored; Save compares them back
            // against this same snapshot.
            var (syncActivity, groupingMethod, activityInterval) = preferences.ActivityTimelineSettings;
            SyncActivityTimelineEvents = syncActivity;
            ActivityTimelineGroupingMethod = groupingMethod;
            ActivityTimelineGroupingInterval = activityInterval;
        }

        /// <summary>
        /// Nothing happens unless the dialog returns true. After closing the account, the sign-out
        /// is forced so no unsynced-data check can block it.
        /// </summary>
        private async Task<bool> closeAccount()
        {
            if (!(await CloseAccountDialog.Handle()).GetValueOrDefault())
                return false;

            await interactorFactory.User.CloseAccount().Execute();
            await signoutAndNavigateToSignin(forceSignout: true);
            return true;
        }

        /// <summary>
        /// A dismissed or declined confirmation returns false without deleting anything. Otherwise
        /// the result dialog receives the full response, whether it succeeded or failed.
        /// </summary>
        private async Task<bool> deleteTimelineData()
        {
            if (!(await DeleteTimelineDataDialog.Handle()).GetValueOrDefault())
                return false;

            var response = await interactorFactory.TimelineEvents.DeleteAll().Execute();

            _ = await TimelineDataDeletionResultDialog.Handle(response);

            return response.IsSuccess;
        }

        /// <summary>
        /// Fetches an authenticated settings link first, then opens it in the browser.
        /// </summary>
        private async Task openExternalCalendarSettings()
        {
            var link = await interactorFactory.ExternalCalendar.GetAuthenticatedSettingsUrl().Execute();
            Browser.OpenUrl(link);
        }

        /// <summary>
        /// With no unsynced entities it signs out at once. Otherwise the dialog decides: null
        /// cancels, true runs a forced sync without signing out, and false forces the logout and
        /// discards the unsynced data.
        /// </summary>
        private async Task signOut()
        {
            var entitiesCount = await interactorFactory.Misc.GetUnsyncedEntities().Execute();
            if (entitiesCount.IsEmpty) // No unsynced entities
            {
                await signoutAndNavigateToSignin();
                return;
            }

            var result = await LogoutConfirmationDialog.Handle(entitiesCount);
            if (!result.HasValue) return; // Cancelled

            if (result.Value)
            {
                // Force sync immediate
                await forceSync(ManualForceSyncOrigin.LogoutConfirmation);
            }
            else
            {
                // Forces logout
                await signoutAndNavigateToSignin(forceSignout: true);
            }
        }

        /// <summary>
        /// A frozen sync manager (after a 401) drops the job, whose state stream then never ends,
        /// so the sync is awaited only until the manager is frozen.
        /// </summary>
        private IObservable<Unit> forceSync(ManualForceSyncOrigin manualForceSyncOrigin)
            => interactorFactory.Sync.TriggerFullSync().Execute()
                .Do(_ => analyticsService.Track(new ManualForceSyncTriggeredEvent(manualForceSyncOrigin)))
                .TakeUntil(syncManager.IsFrozen.Where(isFrozen => isFrozen))
                .DefaultIfEmpty();

        /// <summary>
        /// forceSignout is passed through to the logout interactor; navigation to the login view
        /// happens only after the logout completes.
        /// </summary>
        private async Task signoutAndNavigateToSignin(bool forceSignout = false)
        {
            await interactorFactory.User.Logout(source: Weldeza.Core.Analytics.LogoutSource.Preferences, forceLogout: forceSignout).Execute();
            rootViewModel.Navigate<LoginViewModel>();
        }

        /// <summary>
        /// Same pattern as the calendar settings: fetch an authenticated account link, then open it
        /// in the browser.
        /// </summary>
        private async Task openExternalAccountSettings()
        {
            var link = await interactorFactory.Misc.GetAuthenticatedAccountLink(ExternalLinkElement.PreferencesAccount).Execute();
            Browser.OpenUrl(link);
        }

        private void createDesktopShortcut(DesktopShortcutType type)
            => desktopShortcutsService.CreateShortcut(DesktopShortcut.FromType(type));

        /// <summary>
        /// Null passes through, so an empty field stays empty rather than being clamped to a
        /// number.
        /// </summary>
        private int? normalizePomodoroFocusInterval(int? interval)
            => interval?.Clamp(5, 120);

        private int? normalizePomodoroBreakInterval(int? interval)
            => interval?.Clamp(1, 60);

        /// <summary>
        /// Resolves the ids into entities in four cases. No project id clears both. An unknown
        /// project resets the stored defaults to DefaultProjectSettings.Default and leaves
        /// DefaultProject null. No task id clears the task. An unknown task stores the project with
        /// no task.
        /// </summary>
        private async Task updateDefaultProject(long? projectId, long? taskId)
        {
            if (!projectId.HasValue)
            {
                DefaultProject = null;
                DefaultTask = null;
                return;
            }
            
            // DefaultProject is assigned before the null check, so a failed lookup leaves it null
            // while the stored defaults are reset.
            DefaultProject = await interactorFactory.Projects.GetById(projectId.Value).Execute();
            if (DefaultProject == null)
            {
                await interactorFactory.Preferences.Update(new EditPreferencesDto
                {
                    DefaultProjectId = DefaultProjectSettings.Default.ProjectId,
                    DefaultTaskId = DefaultProjectSettings.Default.TaskId
                }).Execute();
                return;
            }
            
            if (!taskId.HasValue)
            {
                DefaultTask = null;
                return;
            }

            DefaultTask = await interactorFactory.Tasks.GetById(taskId.Value).Execute();
            if (DefaultTask == null)
            {
                await interactorFactory.Preferences.Update(new EditPreferencesDto
                {
                    DefaultProjectId = projectId,
                    DefaultTaskId = null
                }).Execute();
            }
        }

        /// <summary>
        /// Returns the input unchanged when it does not parse as a time of day. This keeps partial
        /// input visible while the user types.
        /// </summary>
        private string formatTime(string text, TimeFormat timeFormat)
        {
            var timeOfDay = TimeOfDayPeriod.ConvertStringToTimeSpan(text);
            if (timeOfDay.HasValue) return timeOfDay.Value.ToFormattedTimeOfDay(timeFormat);

            return text;
        }

        /// <summary>
        /// Formats both ends of the stored period in the given time format and assigns them to the
        /// editable reminder fields.
        /// </summary>
        private void updateReminderFromAndTo(TimeOfDayPeriod reminderPeriod, TimeFormat format)
        {
            var formattedReminderPeriod = FormattedTimeOfDayPeriod.FromTimeOfDayPeriod(reminderPeriod, format);
            ReminderFrom = formattedReminderPeriod.From;
            ReminderTo = formattedReminderPeriod.To;
        }

        /// <summary>
        /// Each rule pairs a property with a stream of its validity. The hot key rules also listen
        /// to hotKeyValidation, so a change to one shortcut re-checks the other two.
        /// </summary>
        private void initializeValidation()
        {
            var proxyHostValid = this.WhenAnyValue(vm => vm.ProxyHost, vm => vm.ProxyMethod, isProxyHostValid);
            ProxyHostValidation = this.ValidationRule<PreferencesWindowViewModel, string>(
                vm => vm.ProxyHost,
                proxyHostValid,
                Resources.InvalidProxyHost
            );

            // Both reminder rules also watch ReminderEnabled, so turning reminders off clears any
            // format error at once.
            var isReminderFromTimeInTheRightFormat = this.WhenAnyValue(vm => vm.ReminderFrom,
                                                          vm => vm.ReminderEnabled,
                                                          isReminderTimeValid);
            ReminderFromTimeValidation = this.ValidationRule<PreferencesWindowViewModel, string>(
                vm => vm.ReminderFrom,
                isReminderFromTimeInTheRightFormat,
                Resources.InvalidReminderTimeOfDay
            );

            var isReminderToTimeInTheRightFormat = this.WhenAnyValue(vm => vm.ReminderTo,
                                                            vm => vm.ReminderEnabled,
                                                            isReminderTimeValid);
            ReminderToTimeValidation = this.ValidationRule<PreferencesWindowViewModel, string>(
                vm => vm.ReminderTo,
                isReminderToTimeInTheRightFormat,
                Resources.InvalidReminderTimeOfDay
            );

            // Combining with the seeded hotKeyValidation subject lets the rule emit for the first
            // key value and re-emit on every tick. The message names the shortcut recorded in
            // takenHotKeys as holding the key.
            var stopContinueGlobalHotKeyUpdated = hotKeyValidation.CombineLatest(
                this.WhenAnyValue(vm => vm.StopContinueGlobalHotKey),
                (_, hotKey) => hotKey
            );
            StopContinueGlobalHotKeyValidation = this.ValidationRule<PreferencesWindowViewModel, HotKey, HotKey>(
                vm => vm.StopContinueGlobalHotKey,
                stopContinueGlobalHotKeyUpdated,
                hotKey => isHotKeyValid(hotKey, Resources.ContinueStopTimerShortcut),
                hotKey => string.Format(Resources.TakenHotKeyErrorMessage, takenHotKeys[hotKey])
            );

            var stopStartGlobalHotKeyUpdated = hotKeyValidation.CombineLatest(
                this.WhenAnyValue(vm => vm.StopStartGlobalHotKey),
                (_, hotKey) => hotKey
            );
            StopStartGlobalHotKeyValidation = this.ValidationRule<PreferencesWindowViewModel, HotKey, HotKey>(
                vm => vm.StopStartGlobalHotKey,
                stopStartGlobalHotKeyUpdated,
                hotKey => isHotKeyValid(hotKey, Resources.StartStopTimerShortcut),
                hotKey => string.Format(Resources.TakenHotKeyErrorMessage, takenHotKeys[hotKey])
            );

            var showHideGlobalHotKeyUpdated = hotKeyValidation.CombineLatest(
                this.WhenAnyValue(vm => vm.ShowHideGlobalHotKey),
                (_, hotKey) => hotKey
            );
            ShowHideGlobalHotKeyValidation = this.ValidationRule<PreferencesWindowViewModel, HotKey, HotKey>(
                vm => vm.ShowHideGlobalHotKey,
                showHideGlobalHotKeyUpdated,
                hotKey => isHotKeyValid(hotKey, Resources.ShowHideAppShortcut),
                hotKey => string.Format(Resources.TakenHotKeyErrorMessage, takenHotKeys[hotKey])
            );

            // Null and out-of-range values both fail. The message is formatted with the same
            // bounds that the clamping uses.
            var pomodoroFocusIntervalValid = this.WhenAnyValue(vm => vm.PomodoroFocusInterval, isPomodoroFocusIntervalValid);
            PomodoroFocusIntervalValidation = this.ValidationRule<PreferencesWindowViewModel, int?>(
                vm => vm.PomodoroFocusInterval,
                pomodoroFocusIntervalValid,
                getPomodoroFocusIntervalValidationMessage()
            );
            
            var pomodoroBreakIntervalValid = this.WhenAnyValue(vm => vm.PomodoroBreakInterval, isPomodoroBreakIntervalValid);
            PomodoroBreakIntervalValidation = this.ValidationRule<PreferencesWindowViewModel, int?>(
                vm => vm.PomodoroBreakInterval,
                pomodoroBreakIntervalValid,
                getPomodoroBreakIntervalValidationMessage()
            );
        }

        /// <summary>
        /// The array order decides which field receives focus when several are invalid. For
        /// example, a bad reminder end time is focused before a bad proxy host. The result depends
        /// only on the six rules listed here.
        /// </summary>
        private bool checkForValidPreferencesAndFocusInvalidField()
        {
            var validations = new[]
            {
                new PreferencesValidationPropertyPair(ReminderToTimeValidation, FocusablePreferencesPropertyType.ReminderToTime),
                new PreferencesValidationPropertyPair(ReminderFromTimeValidation, FocusablePreferencesPropertyType.ReminderFromTime),
                new PreferencesValidationPropertyPair(ProxyHostValidation, FocusablePreferencesPropertyType.ProxyHost),
                new PreferencesValidationPropertyPair(StopContinueGlobalHotKeyValidation,
                    FocusablePreferencesPropertyType.StopContinueGlobalHotKey),
                new PreferencesValidationPropertyPair(ShowHideGlobalHotKeyValidation,
                    FocusablePreferencesPropertyType.ShowHideGlobalHotKey),
                new PreferencesValidationPropertyPair(StopStartGlobalHotKeyValidation,
                    FocusablePreferencesPropertyType.StopStartGlobalHotKey),
            };

            // The null-conditional yields a nullable property type, so "no invalid pair" becomes
            // null.
            var firstInvalidProperty = validations.FirstOrDefault(pair => !pair.IsValid)?.Property;

            if (firstInvalidProperty.HasValue)
            {
                focusOnProperty.OnNext(firstInvalidProperty.Value);
            }

            // True means every listed rule is valid, in which case no focus request was pushed.
            return !firstInvalidProperty.HasValue;
        }

        /// <summary>
        /// Uses the same 5 and 120 bounds as normalizePomodoroFocusInterval and
        /// isPomodoroFocusIntervalValid; changing one set means changing the others.
        /// </summary>
        private static string getPomodoroFocusIntervalValidationMessage() 
            => string.Format(
                Resources.InvalidPomodoroFocusInterval,
                5,
                120);
        
        private static string getPomodoroBreakIntervalValidationMessage() 
            => string.Format(
                Resources.InvalidPomodoroBreakInterval,
                1,
                60);

        /// <summary>
        /// Returns true without asking when Pomodoro stays enabled or no session is running.
        /// Otherwise a dismissed or declined dialog returns false. On confirmation it returns
        /// whatever StopSession reports.
        /// </summary>
        public async Task<bool> ConfirmPomodoroStopIfNeeded()
        {
            if (PomodoroEnabled || !isPomodoroRunning.Value) return true;
            
            var confirmed = await PomodoroStopConfirmationDialog.Handle((
                Resources.PomodoroDisableWhileRunningTitle,
                Resources.PomodoroDisableWhileRunningMessage
            ));
            if (!confirmed.HasValue || !confirmed.Value) return false;
            
            var stopSession = await pomodoroTimerService.StopSession();
            return stopSession;
        }

        /// <summary>
        /// Reports each group of settings a save changed.
        /// </summary>
        public void ReportAnalyticsOnSave(List<SettingsGroup> settingsChanges)
            => settingsChanges.ForEach(group => analyticsService.Track(new SettingsChangedEvent(group)));

        /// <summary>
        /// Returns an empty list, after focusing the first invalid field, when validation fails.
        /// Otherwise local settings are written first, then preferences, and the returned list
        /// holds every settings group that changed.
        /// </summary>
        public async Task<List<SettingsGroup>> Save()
        {
            if (!checkForValidPreferencesAndFocusInvalidField())
                return new List<SettingsGroup>();

            var settingsChanges = new List<SettingsGroup>();

            // The proxy values are packed into one ProxySettings, so any changed field saves the
            // whole proxy setting and adds a single Proxy group.
            setLocalSettings(
                (settings) => settings.Proxy,
                SettingsGroup.Proxy,
                new ProxySettings(
                    ProxyMethod,
                    new ProxyCredentials(
                        ProxyHost,
                        ProxyPort,
                        ProxyUserName,
                        ProxyPassword
                    ),
                    IgnoreSSL
                ),
                ref settingsChanges
            );

            setLocalSettings(
                (settings) => settings.InstallUpdatesAutomatically,
                SettingsGroup.InstallUpdatesAutomatically,
                InstallUpdatesAutomatically,
                ref settingsChanges
            );

            await updatePreferences(settingsChanges);

            return settingsChanges;
        }

        /// <summary>
        /// Returns without doing anything while no preferences snapshot has arrived. Otherwise each
        /// differing property is copied into one DTO, autotracking adds its own changes, and a
        /// single Update call sends it. The call is made even when nothing differs.
        /// </summary>
        private async Task updatePreferences(List<SettingsGroup> settingsChanges)
        {
            var p = preferences?.Value;
            if (p == null) return;

            var updateDto = new EditPreferencesDto();

            update(() => UiMode != p.Theme,
                   () => updateDto.Theme = UiMode,
                   SettingsGroup.UiMode);

            // For example, a stored project 10 with no task, and a user who picks project 10 with
            // task 3. The task ids differ, so both ids are sent and DefaultProject is reported.
            update(() => DefaultProject?.Id != p.DefaultProjectSettings.ProjectId
                         || DefaultTask?.Id != p.DefaultProjectSettings.TaskId,
                   () =>
                   {
                       updateDto.DefaultProjectId = DefaultProject?.Id;
                       updateDto.DefaultTaskId = DefaultTask?.Id;
                   },
                   SettingsGroup.DefaultProject);

            update(() => TimeEntryDisplayMode != p.TimeEntryDisplayMode,
                () => updateDto.TimeEntryDisplayMode = TimeEntryDisplayMode,
                SettingsGroup.TimeEntryDisplayMode);

            update(() => KeepWindowOnTop != p.KeepWindowOnTop,
                () => updateDto.KeepWindowOnTop = KeepWindowOnTop,
                SettingsGroup.KeepWindowOnTop);

            update(() => RunAppOnStartup != p.RunAppOnStartup,
                   () => updateDto.RunAppOnStartup = RunAppOnStartup,
                   SettingsGroup.RunAppOnStartup);

            update(() => StopEntryOnShutdownEnabled != p.StopEntryOnShutdown,
                () => updateDto.StopEntryOnShutdown = StopEntryOnShutdownEnabled,
                SettingsGroup.StopEntryOnShutdown);

            update(() => IsSummaryTotalViewVisible != p.IsSummaryTotalViewVisible,
                () => updateDto.IsSummaryTotalViewVisible = IsSummaryTotalViewVisible,
                SettingsGroup.ShowSummaryTotal);

            update(() => IsGoalsViewVisible != p.IsGoalsViewVisible,
                () => updateDto.IsGoalsViewVisible = IsGoalsViewVisible,
                SettingsGroup.IsGoalsViewVisible);
            
            update(() => ModifyOnStartTimeChange != p.ModifyOnStartTimeChange,
                () => updateDto.ModifyOnStartTimeChange = ModifyOnStartTimeChange,
                SettingsGroup.StartTimeChangeAction);

            update(() => TimeEntryStartStopInputMode != p.TimeEntryStartStopInputMode,
                () => updateDto.TimeEntryStartStopInputMode = TimeEntryStartStopInputMode,
                SettingsGroup.TimeEntryStartStopInputMode);

            // Each reminder field adds the Reminder group on its own. Changing both the interval
            // and the days, for example, puts Reminder in the list twice, and
            // ReportAnalyticsOnSave then tracks it twice.
            update(() => ReminderEnabled != p.ReminderSettings.Enabled,
                   () => updateDto.ReminderEnabled = ReminderEnabled,
                   SettingsGroup.Reminder);

            update(() => ReminderInterval != p.ReminderSettings.Interval,
                   () => updateDto.ReminderIntervalInMinutes = ReminderInterval,
                   SettingsGroup.Reminder);

            // The period is rebuilt from the current from and to text, then compared with the
            // stored period to decide whether it is sent.
            var updatedReminderPeriod = new TimeOfDayPeriod(ReminderFrom, ReminderTo);
            update(() => updatedReminderPeriod != p.ReminderSettings.Period,
                   () => updateDto.ReminderPeriod = updatedReminderPeriod,
                   SettingsGroup.Reminder);

            update(() => ReminderDays != p.ReminderSettings.Days,
                   () => updateDto.ReminderDays = ReminderDays,
                   SettingsGroup.Reminder);

            update(() => IdleDetectionEnabled != p.IdleDetectionSettings.Enabled,
                () => updateDto.IdleDetectionEnabled = IdleDetectionEnabled,
                SettingsGroup.IdleDetection);

            update(() => IdleNotificationInterval != p.IdleDetectionSettings.Interval,
                () => updateDto.IdleDetectionIntervalInMinutes = IdleNotificationInterval,
                SettingsGroup.IdleDetection);

            // Reads the mirrored toggle rather than RecordActivity, because a subject has no
            // synchronous value.
            update(() => recordActivity.Value != p.RecordTimeline,
                () => updateDto.RecordTimeline = recordActivity.Value,
                SettingsGroup.TimelineRecording);

            update(() => SyncActivityTimelineEvents != p.ActivityTimelineSettings.SyncEvents,
                () => updateDto.ActivityTimelineSyncEvents = SyncActivityTimelineEvents,
                SettingsGroup.TimelineRecording);

            update(() => ActivityTimelineGroupingMethod != p.ActivityTimelineSettings.GroupingMethod,
                () => updateDto.ActivityTimelineGroupingMethod = ActivityTimelineGroupingMethod,
                SettingsGroup.TimelineRecording);

            update(() => ActivityTimelineGroupingInterval != p.ActivityTimelineSettings.GroupingInterval,
                () => updateDto.ActivityTimelineGroupingInterval = ActivityTimelineGroupingInterval,
                 SettingsGroup.TimelineRecording);

            update(() => SnapInitialLocation != p.CalendarSnapInitialLocation,
                () => updateDto.CalendarSnapInitialLocation = SnapInitialLocation,
                SettingsGroup.SnapInitialLocation);

            update(() => SnapDuration != p.CalendarSnapDuration,
                () => updateDto.CalendarSnapDuration = SnapDuration,
                SettingsGroup.SnapDuration);
            
            update(() => TimeEntrySuggestionsEnabled != p.TimeEntryGhostSuggestionsEnabled,
                () => updateDto.TimeEntryGhostSuggestionsEnabled = TimeEntrySuggestionsEnabled,
                SettingsGroup.TimeEntrySuggestions);

            update(() => ShowHideGlobalHotKey != p.ShowHideWeldezaKeyboardShortcut,
                () => updateDto.ShowHideWeldezaKeyboardShortcut = ShowHideGlobalHotKey,
                SettingsGroup.ShowHideGlobalHotKey);

            update(() => StopContinueGlobalHotKey != p.StopContinueKeyboardShortcut,
                () => updateDto.StopContinueKeyboardShortcut = StopContinueGlobalHotKey,
                SettingsGroup.StopContinueGlobalHotKey);

            update(() => StopStartGlobalHotKey != p.StopStartKeyboardShortcut,
                () => updateDto.StopStartKeyboardShortcut = StopStartGlobalHotKey,
                SettingsGroup.StopStartGlobalHotKey);

            update(() => StartShortcutMode != p.StartShortcutMode,
                () => updateDto.StartShortcutMode = StartShortcutMode,
                SettingsGroup.StartShortcutMode);

            update(() => ProjectShortcutEnabled != p.ProjectShortcutEnabled,
                () => updateDto.ProjectShortcutEnabled = ProjectShortcutEnabled,
                SettingsGroup.ProjectShortcutEnabled);
            
            update(() => TagsShortcutEnabled != p.TagsShortcutEnabled,
                () => updateDto.TagsShortcutEnabled = TagsShortcutEnabled,
                SettingsGroup.TagsShortcutEnabled);
            
            update(() => SharingShortcutEnabled != p.SharingShortcutEnabled,
                () => updateDto.SharingShortcutEnabled = SharingShortcutEnabled,
                SettingsGroup.SharingShortcutEnabled);
            
            update(() => PomodoroEnabled != p.PomodoroSettings.IsEnabled,
                () => updateDto.PomodoroEnabled = PomodoroEnabled,
                SettingsGroup.Pomodoro);

            // Uses the clamped copy rather than the raw property. A typed 200 is sent as 120, and
            // an empty field is sent as the default interval.
            var focusInterval = pomodoroFocusInterval.Value ?? PomodoroSettings.Default.FocusIntervalInMinutes;
            update(() => focusInterval != p.PomodoroSettings.FocusIntervalInMinutes,
                () => updateDto.PomodoroFocusIntervalInMinutes = focusInterval,
                SettingsGroup.Pomodoro);
            
            var breakInterval = pomodoroBreakInterval.Value ?? PomodoroSettings.Default.BreakIntervalInMinutes;
            update(() => breakInterval != p.PomodoroSettings.BreakIntervalInMinutes,
                () => updateDto.PomodoroBreakIntervalInMinutes = breakInterval,
                SettingsGroup.Pomodoro);

            update(() => PomodoroCountdownTimerEnabled != p.PomodoroSettings.CountdownTimer,
                () => updateDto.PomodoroCountdownTimer = PomodoroCountdownTimerEnabled,
                SettingsGroup.Pomodoro);
            
            update(() => TrackBreaksAsTimeEntries != p.PomodoroSettings.TrackBreaksAsTimeEntries,
                () => updateDto.PomodoroTrackBreaksAsTimeEntries = TrackBreaksAsTimeEntries,
                SettingsGroup.Pomodoro);
            
            update(() => PomodoroAutoStartFocusSessions != p.PomodoroSettings.AutoStartFocus,
                () => updateDto.PomodoroAutoStartFocus = PomodoroAutoStartFocusSessions,
                SettingsGroup.Pomodoro);

            update(() => PomodoroAutoStartBreaks != p.PomodoroSettings.AutoStartBreak,
                () => updateDto.PomodoroAutoStartBreak = PomodoroAutoStartBreaks,
                SettingsGroup.Pomodoro);

            update(() => ShowPomodoroNotifications != p.PomodoroSettings.ShowNotifications,
                () => updateDto.PomodoroShowNotifications = ShowPomodoroNotifications,
                SettingsGroup.Pomodoro);

            update(() => PomodoroSoundsEnabled != p.PomodoroSettings.SoundsEnabled,
                () => updateDto.PomodoroGlobalSoundEnabled = PomodoroSoundsEnabled,
                SettingsGroup.Pomodoro);

            update(() => PomodoroFocusSoundName != p.PomodoroSettings.FocusSoundName,
                () => updateDto.PomodoroFocusSound = PomodoroFocusSoundName,
                SettingsGroup.Pomodoro);

            // Must run before Update, because it adds autotracking fields to the same DTO and
            // appends its groups to the same list.
            await AutotrackingViewModel.Save(settingsChanges, updateDto);

            await interactorFactory.Preferences.Update(updateDto).Execute();

            // The condition is checked first. Only a true result records the group and writes the
            // field, so unchanged settings stay unset in the DTO.
            void update(Func<bool> condition, Action updateAction, SettingsGroup settingsGroup)
            {
                if (!condition()) return;
                settingsChanges.Add(settingsGroup);
                updateAction();
            }
        }

        private static bool isProxyHostValid(string proxyHost, ProxyMethod proxyMethod)
            => proxyMethod != ProxyMethod.CustomProxy || Uri.CheckHostName(proxyHost) != UriHostNameType.Unknown;

        /// <summary>
        /// A disabled reminder or an empty time always passes; any other text must parse as a time
        /// of day.
        /// </summary>
        private static bool isReminderTimeValid(string time, bool isReminderEnabled)
        {
            if (!isReminderEnabled || time == "") return true;
            return TimeOfDayPeriod.TryConvertStringToTimeSpan(time, out _);
        }

        /// <summary>
        /// Null fails outright before the range check, so an empty focus interval field is reported
        /// as invalid.
        /// </summary>
        private static bool isPomodoroFocusIntervalValid(int? interval)
            => interval != null && interval.IsInRange(5, 120);
        
        private static bool isPomodoroBreakIntervalValid(int? interval)
            => interval != null && interval.IsInRange(1, 60);

        /// <summary>
        /// A key is valid when nobody holds it, or when the holder is this same shortcut. For
        /// example, if the show-hide shortcut holds key K, setting K for the start-stop shortcut is
        /// invalid.
        /// </summary>
        private bool isHotKeyValid(HotKey hotKey, string hotKeyDescription)
            => !takenHotKeys.ContainsKey(hotKey) || takenHotKeys[hotKey] == hotKeyDescription;

        /// <summary>
        /// Releases the old key only if this shortcut held it, and claims the new key only if it is
        /// free and not None. If another shortcut already holds the new key, the dictionary is left
        /// as it is and validation reports the clash.
        /// </summary>
        private void updateTakenHotKeys(HotKey oldHotKey, HotKey newHotKey, string hotKeyDescription)
        {
            var wasHotKeyReservedBefore = oldHotKey != HotKey.None
                                          && takenHotKeys.ContainsKey(oldHotKey)
                                          && takenHotKeys[oldHotKey] == hotKeyDescription;
            if (wasHotKeyReservedBefore)
                takenHotKeys.Remove(oldHotKey);

            if (newHotKey == HotKey.None || takenHotKeys.ContainsKey(newHotKey)) return;

            takenHotKeys[newHotKey] = hotKeyDescription;
        }

        /// <summary>
        /// Two nulls, or two equal values, leave storage untouched and add nothing. Any other case
        /// records the group and saves the new value. For example, if true is stored and false is
        /// set, InstallUpdatesAutomatically is added and false is saved.
        /// </summary>
        private void setLocalSettings<T>(
            Func<ILocalSettings, ISettingsStorage<T>> storageSelector,
            SettingsGroup settingsGroup,
            T setting,
            ref List<SettingsGroup> settingsChanges
        )
        {
            var storage = storageSelector(localSettings);
            var oldSetting = storage.CurrentValue;

            if (oldSetting == null && setting == null)
                return;

            if (Equals(oldSetting, setting))
                return;

            settingsChanges.Add(settingsGroup);
            storage.Save(setting);
        }

        /// <summary>
        /// The in-progress and completed texts include the version string, or an empty string when
        /// there is none. Any status not listed maps to an empty text.
        /// </summary>
        private static string getLatestVersionText(UpdateCheckStatus status)
            => status.DownloadStatus switch
                {
                    DownloadStatus.CheckingForUpdates => Resources.CheckingForUpdates,
                    DownloadStatus.InProgress         => string.Format(Resources.DownloadingVersion0, status.VersionString.ValueOr("")),
                    DownloadStatus.Completed          => Resources.Version + " " + status.VersionString.ValueOr(""),
                    DownloadStatus.NoUpdatesAvailable => Resources.YouAreUpToDate,
                    _                                 => ""
                };

        /// <summary>
        /// Emits true only for a completed download; every other status disables UpdateAndRestart.
        /// </summary>
        private IObservable<bool> canUpdate()
            => updateService.UpdateStatus
                .Select(updateStatus => updateStatus.DownloadStatus == DownloadStatus.Completed)
                .ObserveOn(schedulerProvider.MainScheduler);

        public void Dispose() {
        }

        /// <summary>
        /// Default and any value not listed both show the WindowsMode label.
        /// </summary>
        public record UiModeViewModel(UiMode UiMode)
        {
            public string Text
                => UiMode switch
                {
                    UiMode.Default    => Resources.WindowsMode,
                    UiMode.Light      => Resources.Light,
                    UiMode.Dark       => Resources.Dark,
                    _                 => Resources.WindowsMode
                };
        }

        /// <summary>
        /// Throws NotSupportedException for any value other than Detailed and Compact, and the
        /// option list includes every enum value.
        /// </summary>
        public record TimeEntryDisplayModeViewModel(TimeEntryDisplayMode DisplayMode)
        {
            public string Text
                => DisplayMode switch
                {
                    TimeEntryDisplayMode.Detailed => Resources.DetailedDisplayStyle,
                    TimeEntryDisplayMode.Compact => Resources.CompactDisplayStyle,
                    _ => throw new NotSupportedException($"Unknown time entry display mode: {DisplayMode}")
                };
        }
        
        /// <summary>
        /// Every mode other than StopRunningTimerAndStartNewOne is labelled with the DoNothing
        /// text.
        /// </summary>
        public record StartShortcutModeViewModel(StartShortcutMode StartShortcutMode)
        {
            public string Text
                => StartShortcutMode switch
                {
                    StartShortcutMode.StopRunningTimerAndStartNewOne => Resources.StopRunningTimerAndStartNewOne,
                    _ => Resources.DoNothing
                };
        }

        /// <summary>
        /// Labels each interval with its number of minutes; any other value throws
        /// NotSupportedException when Text is read.
        /// </summary>
        public record ActivityTimelineGroupingIntervalViewModel(ActivityTimelineGroupingInterval Interval)
        {
            public string Text
                => Interval switch
                {
                    ActivityTimelineGroupingInterval.FifteenMinutes => $"15 {Resources.Minutes}",
                    ActivityTimelineGroupingInterval.ThirtyMinutes => $"30 {Resources.Minutes}",
                    ActivityTimelineGroupingInterval.SixtyMinutes => $"60 {Resources.Minutes}",
                    _ => throw new NotSupportedException($"Unknown activity timeline interval: {Interval}")
                };
        }
    }
}
