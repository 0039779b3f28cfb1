/*
 * Drives the main window. It loads the timer and the three tabs (list, pomodoro, calendar) and
 * turns sync progress, the running entry and preferences into title, banner, theme and
 * window-behaviour streams. It also exposes commands for pomodoro start and continue, updates and
 * dummy data. Work that should live only while the view is shown is subscribed inside
 * WhenActivated and disposed with it: timeline recording, the startup registry, hot keys, periodic
 * background jobs, the one-time nudge modal, goal celebrations and onboarding hints. The remaining
 * streams are wired once in the constructor. Pomodoro start and continue ask for confirmation only
 * when a pomodoro is already running, as tracked by isPomodoroRunning.
 */
using System;
using System.Linq;
using System.Text;
using System.Reactive;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Analytics;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Services;
using Weldeza.Storage.Settings;
using Weldeza.Core.Sync;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Services.TimelineActivity;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Networking.Exceptions;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.Services.Win32;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Shared.Models;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public partial class MainViewModel : RoutableViewModel, IActivatableViewModel
    {
        /// <summary>
        /// When timeService.CurrentDateTime minus the user's At is less than seven days,
        /// isEligibleForWeldeza20Nudge returns false. An account exactly seven days old passes this
        /// check.
        /// </summary>
        private static readonly TimeSpan minimumAccountAgeForWeldeza20Nudge = TimeSpan.FromDays(7);

        private readonly IInteractorFactory interactorFactory;
        private readonly ISchedulerProvider schedulerProvider;
        private readonly IHotKeyService hotKeyService;
        private readonly IUpdateService updateService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IFocusPresenceService focusPresenceService;
        private readonly ITimeService timeService;
        private readonly IPathProvider pathProvider;
        private readonly ILaunchOnStartupService launchOnStartupService;

        /// <summary>
        /// Pushed by the show/hide hot key registered in registerHotKeys and exposed read-only as
        /// ShowOrHideWindow.
        /// </summary>
        private readonly Subject<Unit> showOrHideWindow = new Subject<Unit>();
        /// <summary>
        /// Holds the current banner text, where an empty string means no banner. Because it is a
        /// BehaviorSubject, new subscribers get the latest text at once, and
        /// isSyncedAndOfflineNotificationVisible can read Value to learn what is displayed.
        /// </summary>
        private readonly BehaviorSubject<string> notificationMessage = new BehaviorSubject<string>("");
        private readonly Subject<Unit> deprecatedNotification = new Subject<Unit>();
        /// <summary>
        /// Mirrors pomodoroTimerService.IsRunning while the view is activated, so
        /// confirmPomodoroStartOrContinue can read the state synchronously. It is false until the
        /// first value arrives.
        /// </summary>
        private readonly BehaviorSubject<bool> isPomodoroRunning = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Ids of goals whose achievement dialog is queued or open, so a goal re-emitted by
        /// ObserveGoals is not queued twice. An id is removed after its dialog closes, so a later
        /// emission in which that goal is still achieved would queue the dialog again.
        /// </summary>
        private readonly HashSet<long> shownGoalIds = new HashSet<long>();
        private readonly Subject<Unit> bringAppToForeground = new Subject<Unit>();

        public ReactiveUI.ReactiveCommand<Unit, IEnumerable<TimeEntry>> GenerateDummyTimeEntries { get; }
        public IObservable<DateTimeOffset> TriggerReminderPopup { get; private set; }
        public IObservable<AutotrackingTimeEntryCreationConfirmationContext> TriggerAutotrackingCreateTimeEntryConfirmation { get; private set; }
        public IObservable<IdleNotificationViewModel> ShowIdleNotification { get; }
        public IObservable<PomodoroNotificationMessage> TriggerPomodoroNotification { get; }
        public ReactiveUI.ReactiveCommand<ContinuePomodoroTimeEntryDto, Unit> PomodoroContinueTimeEntry { get; }
        public ReactiveUI.ReactiveCommand<TimeEntryStartOrigin, Unit> PomodoroStartTimeEntry { get; }
        public IObservable<Unit> ForceClosePomodoroNotification { get; }
        public ITabViewModel[] Tabs { get; }

        /// <summary>
        /// Raises change notifications, so the view follows tab switches made in code, such as the
        /// one in switchToListViewIfPomodoroWasOpen.
        /// </summary>
        [Reactive]
        public ITabViewModel SelectedTab { get; set; }

        public TimerViewModel TimerViewModel { get; }
        public IObservable<string> StatusTitle { get; }
        public IObservable<string> DescriptionTitle { get; }
        public IObservable<string> ProjectTitle { get; }
        public IObservable<bool> IsRunning { get; private set; }
        public IObservable<Unit> ShowOrHideWindow { get; }
        public IObservable<bool> KeepWindowOnTop { get; }
        public IObservable<UiMode> Theme { get; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> CloseNotification { get; }
        public IObservable<double> PomodoroSessionProgress { get; }
        public IObservable<string> NotificationMessage { get; }
        public IObservable<Unit> DeprecatedNotification { get; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> UpdateAndRestart { get; }

        public IObservable<bool> ShowCalendarViewTabHint { get; private set; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> SkipCalendarViewTabHint { get; private set; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> DismissCalendarOnboarding { get; private set; }

        public IObservable<bool> ShowPomodoroViewTabHint { get; private set; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> SkipPomodoroViewTabHint { get; private set; }
        public ReactiveUI.ReactiveCommand<Unit, Unit> DismissPomodoroOnboarding { get; private set; }

        public ShouldContinueWithoutArchivedProjectDialog ShouldContinueWithoutArchivedProjectDialog { get; } = new ShouldContinueWithoutArchivedProjectDialog();
        public ViewModelInteraction<GoalAchievementViewModel, Goal> GoalAchievementDialog { get; }

        public ViewModelInteraction<TryWeldezaModalViewModel> TryWeldezaModal { get; }

        public ReactiveUI.ViewModelActivator Activator { get; } = new ReactiveUI.ViewModelActivator();

        public IObservable<Unit> BringAppToForeground { get; }

        public MainViewModel(
            IRootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            IHotKeyService hotKeyService,
            ISetupAssistantService setupAssistantService,
            ITimelineRecordingService timelineRecordingService,
            ILocalSettings localSettings,
            ISyncManager syncManager,
            IAutotrackingService autotrackingService,
            ITimeService timeService,
            IErrorHandlingService errorHandlingService,
            IUpdateService updateService,
            IPomodoroTimerService pomodoroTimerService,
            IOnboardingService onboardingService,
            IFocusPresenceService focusPresenceService,
            IPathProvider pathProvider,
            ILaunchOnStartupService launchOnStartupService)
            : base(rootViewModel, "Main")
        {
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(hotKeyService, nameof(hotKeyService));
            Ensure.Argument.IsNotNull(setupAssistantService, nameof(setupAssistantService));
            Ensure.Argument.IsNotNull(timelineRecordingService, nameof(timelineRecordingService));
            Ensure.Argument.IsNotNull(localSettings, nameof(localSettings));
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));
            Ensure.Argument.IsNotNull(autotrackingService, nameof(autotrackingService));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));
            Ensure.Argument.IsNotNull(errorHandlingService, nameof(errorHandlingService));
            Ensure.Argument.IsNotNull(updateService, nameof(updateService));
            Ensure.Argument.IsNotNull(pomodoroTimerService, nameof(pomodoroTimerService));
            Ensure.Argument.IsNotNull(onboardingService, nameof(onboardingService));
            Ensure.Argument.IsNotNull(focusPresenceService, nameof(focusPresenceService));
            Ensure.Argument.IsNotNull(pathProvider, nameof(pathProvider));

            this.interactorFactory = interactorFactory;
            this.schedulerProvider = schedulerProvider;
            this.hotKeyService = hotKeyService;
            this.updateService = updateService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.focusPresenceService = focusPresenceService;
            this.timeService = timeService;
            this.pathProvider = pathProvider;
            this.launchOnStartupService = launchOnStartupService;

            GenerateDummyTimeEntries = ReactiveUI.ReactiveCommand.CreateFromTask(generateDummyTimeEntries);
            PomodoroContinueTimeEntry = ReactiveUI.ReactiveCommand.CreateFromTask<ContinuePomodoroTimeEntryDto>(continuePomodoroTimeEntry);
            PomodoroStartTimeEntry = ReactiveUI.ReactiveCommand.CreateFromTask<TimeEntryStartOrigin>(startNewPomodoroTimeEntry);

            // Loaded in normal visual mode. Its IsRunning and EditableTimeEntry feed the
            // description and project title streams below.
            TimerViewModel = rootViewModel.Load<TimerViewModel, TimerViewModel.Input>(
                new TimerViewModel.Input(TimerViewModel.VisualMode.Normal));
            IsRunning = TimerViewModel.IsRunning;
            BringAppToForeground = bringAppToForeground.AsObservable();

            // Order matters: LastOpenedTab is an index into this array, and index 0, the list
            // view, is the fallback used by switchToListViewIfPomodoroWasOpen.
            Tabs = new ITabViewModel[]
            {
                rootViewModel.Load<ListViewModel>(),
                rootViewModel.Load<PomodoroViewModel>(),
                rootViewModel.Load<CalendarViewModel>()
            };

            // Clamping keeps a stored index inside the array: with three tabs, a saved 5 selects
            // index 2 and a saved -1 selects index 0.
            var selectedTabIndex = localSettings.LastOpenedTab.CurrentValue.Clamp(0, Tabs.Length - 1);
            SelectedTab = Tabs[selectedTabIndex];
            CloseNotification = ReactiveUI.ReactiveCommand.Create(clearNotificationMessage);
            PomodoroSessionProgress = pomodoroTimerService.ProgressPercentage;

            // Common source for every preference-driven stream, observed on the main scheduler so
            // handlers that touch UI state run there. It is not shared, so each Select below
            // subscribes to it separately.
            var preferences = interactorFactory.Preferences.ObserveChanges().Execute().ObserveOn(schedulerProvider.MainScheduler);

            // Creates a GoalAchievementViewModel for each goal passed to Handle. It is driven from
            // showAchievementDialog.
            GoalAchievementDialog = new ViewModelInteraction<GoalAchievementViewModel, Goal>(getGoalAchievementViewModel);
            // Lets the time entries interactor ask, through this view's dialog, whether to
            // continue without an archived project. The registration is made once in the
            // constructor, not per activation.
            interactorFactory.TimeEntries.RegisterShouldContinueWithoutArchivedProjectDialog(() => ShouldContinueWithoutArchivedProjectDialog.Handle(Unit.Default));
            // Each Handle call builds a new modal view model.
            TryWeldezaModal = new ViewModelInteraction<TryWeldezaModalViewModel>(() => new TryWeldezaModalViewModel(analyticsService));

            // Everything registered in this block is disposed on deactivation and set up again on
            // the next activation.
            this.WhenActivated(disposable =>
            {
                // Switches timeline recording to follow RecordTimeline. There is no
                // DistinctUntilChanged, so every preferences emission re-applies the current
                // value.
                preferences
                    .Select(preferences => preferences.RecordTimeline)
                    .Subscribe(timelineRecordingService.SwitchRecording)
                    .DisposedBy(disposable);

                // DistinctUntilChanged lets only a real change of the pomodoro setting through, so
                // the tab check runs when the feature is toggled rather than on every preference
                // edit.
                preferences
                    .Select(p => p.PomodoroSettings.IsEnabled)
                    .DistinctUntilChanged()
                    .Subscribe(switchToListViewIfPomodoroWasOpen)
                    .DisposedBy(disposable);

                // Keeps the launch-on-startup registry in step with the preference. updateRegistry
                // also skips the write when the current state already matches.
                preferences
                   .Select(p => p.RunAppOnStartup)
                   .DistinctUntilChanged()
                   .Subscribe(updateRegistry)
                   .DisposedBy(disposable);

                // The pomodoro state decides whether starting an entry needs confirmation.
                pomodoroTimerService.IsRunning
                    .Subscribe(isPomodoroRunning.OnNext)
                    .DisposedBy(disposable);

                // The returned subscription is tied to the activation like the rest of this block.
                analyticsService.InitializeProperties(interactorFactory, schedulerProvider)
                    .DisposedBy(disposable);

                // The periodic jobs run while the signed-in user's main screen is up.
                new[]
                {
                    interactorFactory.Sync.StartPeriodicSync(schedulerProvider.BackgroundScheduler).Execute(),
                    interactorFactory.TimelineEvents.StartPeriodicUpload(schedulerProvider.BackgroundScheduler).Execute(),
                    interactorFactory.TimelineEvents.StartPeriodicCleanup(schedulerProvider.BackgroundScheduler).Execute(),
                    interactorFactory.ExternalCalendar.StartPeriodicPull().Execute(),
                    interactorFactory.Analytics.StartPeriodicPostHogAnalyticsFlush().Execute(),
                    interactorFactory.Analytics.StartPeriodicSettingsSnapshot().Execute(),
                    interactorFactory.Analytics.StartPeriodicUptime().Execute(),
                    interactorFactory.Analytics.StartPeriodicMemoryUsage().Execute()
                }.ForEach(job => job.DisposedBy(disposable));

                // A change to any one of the three shortcut preferences re-runs registerHotKeys,
                // which rebinds all three. The async lambda is not awaited by Subscribe, so later
                // emissions do not wait for an earlier registration to finish.
                preferences
                    .Select(p => p.StopContinueKeyboardShortcut)
                    .DistinctUntilChanged()
                    .Subscribe(async _ => await registerHotKeys())
                    .DisposedBy(disposable);

                preferences
                    .Select(p => p.StopStartKeyboardShortcut)
                    .DistinctUntilChanged()
                    .Subscribe(async _ => await registerHotKeys())
                    .DisposedBy(disposable);

                preferences
                    .Select(p => p.ShowHideWeldezaKeyboardShortcut)
                    .DistinctUntilChanged()
                    .Subscribe(async _ => await registerHotKeys())
                    .DisposedBy(disposable);

                // After each sync that reaches Synced, the autotracking rules are refreshed. As
                // with the hot keys, Subscribe does not wait for the refresh to finish.
                syncManager.ProgressObservable
                    .Where(progress => progress == SyncProgress.Synced)
                    .Subscribe(async _ => await autotrackingService.RefreshAutotrackingRules())
                    .DisposedBy(disposable);

                // The eligibility task starts here, once per activation. Both subscriptions below
                // await this same task, so they see one shared result.
                var weldeza20NudgeEligibility = isEligibleForWeldeza20Nudge();

                // Cold: each of the two subscriptions below waits for its own first
                // ProgressObservable value, then emits the shared eligibility result once and
                // completes. No sync progress means no nudge decision at all.
                var willShowWeldeza20Nudge = syncManager.ProgressObservable
                    .Take(1)
                    .SelectMany(_ => Observable.FromAsync(() => weldeza20NudgeEligibility));

                // The setup assistant is initialised with the eligibility result. Concat runs one
                // initialisation at a time, and only one value ever arrives.
                willShowWeldeza20Nudge
                    .Select(willShowNudge => Observable.FromAsync(() => setupAssistantService.Initialize(willShowNudge)))
                    .Concat()
                    .Subscribe()
                    .DisposedBy(disposable);

                // When eligible, the modal is shown, and only after it completes is
                // ShownNativeWeldeza20AwarenessNudge stored. After that, the next eligibility
                // check returns false at its first test. If the modal never completes, the flag is
                // not written.
                willShowWeldeza20Nudge
                    .Where(willShowNudge => willShowNudge)
                    .Select(_ => TryWeldezaModal.Handle())
                    .Concat()
                    .Select(_ => Observable.FromAsync(markWeldeza20NudgeAsShown))
                    .Concat()
                    .Subscribe()
                    .DisposedBy(disposable);

                // An achieved goal the user has not acknowledged yet is celebrated, one at a time.
                interactorFactory.Goals.ObserveGoals().Execute()
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .SelectMany(goals => goals.Where(shouldShowAchievementDialog))
                    .Select(showAchievementDialog)
                    .Concat()
                    .Subscribe()
                    .DisposedBy(disposable);

                setupOnboarding(schedulerProvider, onboardingService, disposable);
            });

            // The reminder, idle and pomodoro notification streams are built once, outside
            // activation, and moved to the main scheduler for the popups that consume them.
            TriggerReminderPopup = interactorFactory.Reminders
                .ObserveReminders()
                .Execute()
                .ObserveOn(schedulerProvider.MainScheduler);

            TriggerAutotrackingCreateTimeEntryConfirmation = autotrackingService
                .AskForConfirmation;

            // Each idle notification message is wrapped in a newly loaded
            // IdleNotificationViewModel before it reaches the view.
            ShowIdleNotification = interactorFactory
                .Reminders
                .ObserveIdleNotifications()
                .Execute()
                .Select(rootViewModel.Load<IdleNotificationViewModel, IdleNotificationMessage>)
                .ObserveOn(schedulerProvider.MainScheduler);

            TriggerPomodoroNotification = interactorFactory
                .Pomodoro
                .Notification()
                .Execute()
                .ObserveOn(schedulerProvider.MainScheduler);

            ForceClosePomodoroNotification = pomodoroTimerService.ForceCloseNotification;

            // Starts with the plain app title. Syncing and OfflineModeDetected append a bracketed
            // suffix, such as AppTitle followed by " (" + Syncing + ")". Any other progress,
            // including Synced, yields "" rather than the initial title.
            StatusTitle = syncManager.ProgressObservable
                .Select(progress => syncProgressToTitleText(progress) ?? "")
                .ObserveOn(schedulerProvider.MainScheduler)
                .StartWith(Resources.AppTitle);

            // Pairs the running flag with the Description stream of the current EditableTimeEntry.
            // Switch follows only the newest entry's stream. Share gives both title streams one
            // subscription. CombineLatest emits nothing until both sides have a value, which is
            // why each title starts with "".
            var timeEntryUpdateObservable = this.TimerViewModel.IsRunning
                .CombineLatest(
                    this.TimerViewModel.WhenAnyValue(vm => vm.EditableTimeEntry)
                        .WhereNotNull()
                        .Switch(vm => vm.Description)
                )
                .ObserveOn(schedulerProvider.MainScheduler)
                .Share();

            // Shows the description only while running: (true, "Write report") gives "Write
            // report", and (false, anything) gives "".
            DescriptionTitle = timeEntryUpdateObservable
                .Select(update => update.Item1 ? update.Item2 : "")
                .StartWith("");

            // Only the running flag is passed on. getProjectTitle reads project, task and client
            // from TimerViewModel.EditableTimeEntry at the moment of the emission.
            ProjectTitle = timeEntryUpdateObservable
                .Select(update => getProjectTitle(update.Item1))
                .StartWith("");

            NotificationMessage = notificationMessage
                .AsObservable()
                .ObserveOn(schedulerProvider.MainScheduler);

            // Offline and API-limit progress set the banner text. Other states map to "" and are
            // filtered out, so they leave the current banner in place. This subscription lasts for
            // the view model's lifetime, not per activation.
            syncManager.ProgressObservable
                .Select(syncProgressToText)
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .Subscribe(notificationMessage);

            // Clears the banner when a sync succeeds, but only if it shows the no-connection text.
            // An API-limit banner therefore stays up after a successful sync.
            syncManager.ProgressObservable
                .Where(isSyncedAndOfflineNotificationVisible)
                .Subscribe(_ => clearNotificationMessage());

            ShowOrHideWindow = showOrHideWindow.AsObservable();

            KeepWindowOnTop = preferences
                .Select(p => p.KeepWindowOnTop)
                .DistinctUntilChanged();

            Theme = preferences
                .Select(p => p.Theme)
                .ObserveOn(schedulerProvider.MainScheduler)
                .DistinctUntilChanged();

            DeprecatedNotification = deprecatedNotification.AsObservable();

            // Deprecated-error signals are moved onto the main scheduler and exposed through
            // DeprecatedNotification.
            errorHandlingService.DeprecatedErrorReceived
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(deprecatedNotification);

            // The command can run only while the latest update status reports a completed
            // download.
            UpdateAndRestart = ReactiveUI.ReactiveCommand.Create(updateService.RestartAndUpdate, canUpdate());
        }

        /// <summary>
        /// Writes the registry only when the requested setting differs from the current
        /// LaunchOnStartup state, so repeated identical values cause no writes.
        /// </summary>
        private void updateRegistry(bool runAppOnStartup)
        {
            if (launchOnStartupService.LaunchOnStartup == runAppOnStartup)
                return;

            launchOnStartupService.SaveLaunchOnStartupRegistry(runAppOnStartup, pathProvider);
        }

        /// <summary>
        /// Falls back to Tabs[0], the list view, only when the pomodoro feature is turned off while
        /// its tab is selected. Enabling it, or disabling it while another tab is open, changes
        /// nothing.
        /// </summary>
        private void switchToListViewIfPomodoroWasOpen(bool isPomodoroEnabled)
        {
            if (SelectedTab is PomodoroViewModel && !isPomodoroEnabled)
                SelectedTab = Tabs[0];
        }

        /// <summary>
        /// Eligible only if the nudge has not been shown, the account is at least seven days old
        /// and the focus desktop app was not used. The checks run in that order and stop at the
        /// first that fails. Any exception from these lookups yields false instead of erroring the
        /// stream.
        /// </summary>
        private async Task<bool> isEligibleForWeldeza20Nudge()
        {
            try
            {
                var preferences = await interactorFactory.Preferences.Get().Execute();

                if (preferences.ShownNativeWeldeza20AwarenessNudge)
                    return false;

                // Takes only the first user value, so later user changes do not re-run the check.
                var user = await interactorFactory.User.ObserveChanges().Execute().FirstAsync();

                if (timeService.CurrentDateTime - user.At < minimumAccountAgeForWeldeza20Nudge)
                    return false;

                var wasFocusAppUsed = await focusPresenceService.WasFocusDesktopAppUsed();

                return !wasFocusAppUsed;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Persists the shown flag, so later eligibility checks stop at their first test.
        /// </summary>
        private Task markWeldeza20NudgeAsShown()
            => interactorFactory
                .Preferences
                .Update(new EditPreferencesDto { ShownNativeWeldeza20AwarenessNudge = true })
                .Execute();

        private void setupOnboarding(ISchedulerProvider schedulerProvider, IOnboardingService onboardingService, CompositeDisposable disposable)
        {
            setupCalendarOnboarding(schedulerProvider, onboardingService, disposable);
            setupPomodoroOnboarding(schedulerProvider, onboardingService, disposable);
        }

        /// <summary>
        /// Starts a new focus session only after confirmPomodoroStartOrContinue agrees. A declined
        /// confirmation leaves the running session as it is.
        /// </summary>
        private async Task startNewPomodoroTimeEntry(TimeEntryStartOrigin origin)
        {
            bool isConfirmed = await confirmPomodoroStartOrContinue();
            if (!isConfirmed)
                return;

            pomodoroTimerService.StartFocus();
        }

        /// <summary>
        /// Uses the same confirmation gate as startNewPomodoroTimeEntry, then continues focus with
        /// the given entry.
        /// </summary>
        private async Task continuePomodoroTimeEntry(ContinuePomodoroTimeEntryDto timeEntryToContinue)
        {
            bool isConfirmed = await confirmPomodoroStartOrContinue();
            if (!isConfirmed)
                return;

            pomodoroTimerService.ContinueFocus(timeEntryToContinue);
        }

        /// <summary>
        /// With no pomodoro running there is nothing to interrupt, so it returns true without a
        /// dialog. Otherwise it asks through the root's confirmation dialog, and a result with no
        /// value counts as no.
        /// </summary>
        private async Task<bool> confirmPomodoroStartOrContinue()
        {
            if (!isPomodoroRunning.Value)
                return true;

            var rootViewModel = (RootViewModel)RootViewModel;
            var result = await rootViewModel.PomodoroStartConfirmationDialog.Handle();
            return result.HasValue && result.Value;
        }

        /// <summary>
        /// Banner text for the offline and API-limit states. Every other state gives "", which the
        /// constructor's Where drops.
        /// </summary>
        private static string syncProgressToText(SyncProgress syncProgress)
        {
            switch (syncProgress)
            {
                case SyncProgress.OfflineModeDetected:
                    return Resources.NoConnectionOnMainViewNotification;
                case SyncProgress.ApiLimiterActive:
                    return Resources.ApiLimiterActiveOnMainViewNotification;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Adds a title suffix for the syncing and offline states. Other states return "", which
        /// StatusTitle passes through as is.
        /// </summary>
        private static string syncProgressToTitleText(SyncProgress syncProgress)
        {
            switch (syncProgress)
            {
                case SyncProgress.Syncing:
                    return $"{Resources.AppTitle} ({Resources.Syncing})";
                case SyncProgress.OfflineModeDetected:
                    return $"{Resources.AppTitle} ({Resources.Offline})";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds "Project: Task • Client" and drops blank parts: project "Site", an empty task and
        /// client "Client A" give "Site • Client A". A blank project gives "" even when a task or
        /// client is set.
        /// </summary>
        private string getProjectTitle(bool isRunning)
        {
            if (!isRunning)
                return "";

            var editableTimeEntry = TimerViewModel.EditableTimeEntry;

            if (string.IsNullOrWhiteSpace(editableTimeEntry.ProjectName))
                return "";

            var projectText = new StringBuilder();
            projectText.Append($"{editableTimeEntry.ProjectName}");

            if (!string.IsNullOrWhiteSpace(editableTimeEntry.TaskName))
                projectText.Append($": {editableTimeEntry.TaskName}");

            if (!string.IsNullOrWhiteSpace(editableTimeEntry.ClientName))
                projectText.Append($" • {editableTimeEntry.ClientName}");

            return projectText.ToString();
        }

        /// <summary>
        /// An empty string hides the banner. It is also the value
        /// isSyncedAndOfflineNotificationVisible compares against.
        /// </summary>
        private void clearNotificationMessage() => notificationMessage.OnNext("");

        /// <summary>
        /// Reads the current preferences instead of the value that triggered the call. It then
        /// unregisters every hot key and registers all three shortcuts again, so a changed shortcut
        /// does not stay bound to its old key.
        /// </summary>
        private async Task registerHotKeys()
        {
            var preferences = await interactorFactory.Preferences.Get().Execute();

            hotKeyService.UnregisterAllHotKeys();

            registerHotKey(preferences.StopContinueKeyboardShortcut, stopContinueTimeEntry);
            registerHotKey(preferences.StopStartKeyboardShortcut, stopStartTimeEntry);
            registerHotKey(preferences.ShowHideWeldezaKeyboardShortcut, () => showOrHideWindow.OnNext(Unit.Default));
        }

        /// <summary>
        /// A shortcut set to HotKey.None is skipped. A pressed key invokes the action on the main
        /// scheduler.
        /// </summary>
        private void registerHotKey(HotKey hotKey, Action action)
        {
            if (hotKey == HotKey.None)
                return;

            hotKeyService.RegisterHotKey(hotKey)
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(_ => action.Invoke());
        }

        /// <summary>
        /// Runs the cogwheel menu's StopContinue command when the root is a RootViewModel, and
        /// otherwise does nothing.
        /// </summary>
        private void stopContinueTimeEntry()
        {
            if (RootViewModel is RootViewModel rootVM)
            {
                rootVM.CogwheelMenuViewModel.StopContinue.Execute().Subscribe();
            }
        }

        /// <summary>
        /// Same as stopContinueTimeEntry, but runs the StopStart command.
        /// </summary>
        private void stopStartTimeEntry()
        {
            if (RootViewModel is RootViewModel rootVM)
            {
                rootVM.CogwheelMenuViewModel.StopStart.Execute().Subscribe();
            }
        }

        private Task<IEnumerable<TimeEntry>> generateDummyTimeEntries()
            => interactorFactory.TimeEntries.GenerateDummy().Execute();

        /// <summary>
        /// Emits true while the latest update status reports a completed download, and false
        /// otherwise, on the main scheduler.
        /// </summary>
        private IObservable<bool> canUpdate()
            => updateService.UpdateStatus
                .Select(updateStatus => updateStatus.DownloadStatus == DownloadStatus.Completed)
                .ObserveOn(schedulerProvider.MainScheduler);

        private bool isSyncedAndOfflineNotificationVisible(SyncProgress progress)
            => progress == SyncProgress.Synced
            && notificationMessage.Value == Resources.NoConnectionOnMainViewNotification;

        private GoalAchievementViewModel getGoalAchievementViewModel(Goal goal)
            => new GoalAchievementViewModel(interactorFactory, goal);

        /// <summary>
        /// A goal qualifies when it is achieved and its dialog is not already queued or open.
        /// </summary>
        private bool shouldShowAchievementDialog(Goal goal)
            => goal.IsAchieved && !shownGoalIds.Contains(goal.Id);

        /// <summary>
        /// Marks the goal when Select runs, not when its dialog opens, so repeated goal lists do
        /// not queue it again while earlier dialogs wait in Concat. The returned observable is
        /// cold: the dialog opens only when Concat subscribes, on the main scheduler, and the id is
        /// removed once the dialog closes.
        /// </summary>
        private IObservable<Unit> showAchievementDialog(Goal goal)
        {
            shownGoalIds.Add(goal.Id);
            return Observable
                .FromAsync(async () =>
                {
                    await GoalAchievementDialog.Handle(goal);
                    shownGoalIds.Remove(goal.Id);
                }, schedulerProvider.MainScheduler);
        }
    }
}
