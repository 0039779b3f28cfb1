/*
 * Backs the cogwheel menu and its keyboard shortcuts. Menu choices become commands that open
 * windows and links, log out, force a sync, and start, stop, continue or switch the time entry
 * mode. The constructor copies interactor streams into subjects and reactive properties so command
 * handlers can read the current state synchronously through .Value. Those streams cover the
 * running entry, default workspace, all visible entries, preferences, pomodoro state and user.
 * When the user is not logged in, only the apps-menu setting is observed and every guarded command
 * stays disabled. The time entry paths call a TimerViewModel that must first be handed in through
 * SetTimerViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

using static Weldeza.Core.Analytics.ManualForceSyncOrigin;
using static Weldeza.Core.Sync.SyncProgress;
using static Weldeza.Shared.Models.Analytics.ContinueTimeEntryMode;
using static Weldeza.Shared.Models.Settings.TimeEntryStartStopInputMode;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class CogwheelMenuViewModel : ReactiveObject, ILoadableViewModel<bool>, IDisposable
    {
        /// <summary>
        /// Holds every subscription made in the constructor, so disposing the view model ends them
        /// all at once.
        /// </summary>
        private readonly CompositeDisposable disposable = new CompositeDisposable();
        private readonly RootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly ITimeService timeService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IAnalyticsService analyticsService;
        private readonly ILocalSettings localSettings;
        private readonly ISyncManager syncManager;

        /// <summary>
        /// Starts empty and replays only the latest id, so a reader taking one value waits for the
        /// first real id instead of getting a default.
        /// </summary>
        private readonly ReplaySubject<long> defaultWorkspaceId;
        /// <summary>
        /// Holds the running entry, or null when none runs; it also stays null whenever the user is
        /// not logged in, because nothing feeds the subject then.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry;
        private readonly BehaviorSubject<TimeEntry> lastTimeEntry;
        private readonly BehaviorSubject<TimeEntry> lastStoppedTimeEntry;
        private readonly BehaviorSubject<bool> isTimeEntryRunning;
        private readonly BehaviorSubject<bool> isPomodoroRunning;
        /// <summary>
        /// Fed from the two subjects above through CombineLatest; both start false, so this stays
        /// false until either stream reports true.
        /// </summary>
        private readonly BehaviorSubject<bool> isTimeEntryOrPomodoroRunning;

        /// <summary>
        /// Fixed at construction; it drives both the command guards and whether the data
        /// subscriptions are made at all.
        /// </summary>
        private readonly bool isLoggedIn;

        [Reactive]
        public bool IsManualMode { get; private set; }

        [Reactive]
        public bool IsMiniTimerUsed { get; private set; }

        [Reactive]
        public bool AppsMenuHasNotBeenVisited { get; private set; }

        public ReactiveCommand<bool, PreferencesWindowViewModel> OpenPreferences { get; }
        public ReactiveCommand<Unit, Unit> LogOut { get; }
        public ReactiveCommand<Unit, ExportImportWindowViewModel> OpenExportImport { get; }
        public ReactiveCommand<Unit, string> OpenReports { get; }
        public ReactiveCommand<Unit, string> OpenWebApp { get; }
        public ReactiveCommand<Unit, string> OpenMobileApps { get; }
        public ReactiveCommand<Unit, string> OpenPlanApp { get; }
        public ReactiveCommand<Unit, FeedbackWindowViewModel> OpenFeedback { get; }
        public ReactiveCommand<TimeEntryStartOrigin, Unit> New { get; }
        public ReactiveCommand<TimeEntryStartOrigin, Unit> Start { get; }
        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditTimeEntryDialog { get; }
        public ReactiveCommand<ContinueTimeEntryMode, Unit> Continue { get; }
        public ReactiveCommand<TimeEntryStopOrigin, Unit> Stop { get; }
        public ReactiveCommand<Unit, Unit> StopContinue { get; }
        public ReactiveCommand<Unit, Unit> StopStart { get; }
        public ReactiveCommand<Unit, Unit> SwitchMiniTimerMode { get; }
        public ReactiveCommand<bool, Unit> SwitchMode { get; }
        public ReactiveCommand<Unit, PreferencesWindowViewModel> CheckForUpdates { get; }
        public ReactiveCommand<ManualForceSyncOrigin, Unit> ForceSync { get; }

        public IObservable<MiniTimerViewModel> MiniTimerViewModel { get; }

        [ObservableAsProperty]
        public string Email { get; }

        public LogoutConfirmationDialogInteraction LogoutConfirmationDialog { get; } = new LogoutConfirmationDialogInteraction();

        /// <summary>
        /// Set from outside through SetTimerViewModel and cleared in Dispose; the manual-mode,
        /// start and stop paths dereference it directly.
        /// </summary>
        private TimerViewModel timerViewModel;

        public CogwheelMenuViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ITimeService timeService,
            IPomodoroTimerService pomodoroTimerService,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService,
            ILocalSettings localSettings,
            ISyncManager syncManager,
            bool isLoggedIn)
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.timeService = timeService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.analyticsService = analyticsService;
            this.localSettings = localSettings;
            this.syncManager = syncManager;
            this.isLoggedIn = isLoggedIn;

            defaultWorkspaceId = new ReplaySubject<long>(1);
            runningTimeEntry = new BehaviorSubject<TimeEntry>(null);
            lastTimeEntry = new BehaviorSubject<TimeEntry>(null);
            lastStoppedTimeEntry = new BehaviorSubject<TimeEntry>(null);
            isTimeEntryRunning = new BehaviorSubject<bool>(false);
            isPomodoroRunning = new BehaviorSubject<bool>(false);
            isTimeEntryOrPomodoroRunning = new BehaviorSubject<bool>(false);

            // Everything that reads or writes the user's data needs a signed-in user.
            var canUseUserData = Observable.Return(isLoggedIn);

            // The guard is one constant value, so each guarded command is enabled or disabled for
            // the whole life of this view model. Preferences, update checks and the mobile and
            // plan links stay available when logged out.
            OpenPreferences = ReactiveCommand.Create<bool, PreferencesWindowViewModel>(openPreferences);
            CheckForUpdates = ReactiveCommand.Create(checkForUpdates);
            OpenFeedback = ReactiveCommand.Create(openFeedback, canUseUserData);
            LogOut = ReactiveCommand.CreateFromTask(logOut, canUseUserData);
            OpenExportImport = ReactiveCommand.Create(openExportImport, canUseUserData);
            OpenReports = ReactiveCommand.CreateFromTask(openReports, canUseUserData);
            OpenWebApp = ReactiveCommand.CreateFromTask(openWebApp, canUseUserData);
            OpenMobileApps = ReactiveCommand.Create(openMobileApps);
            OpenPlanApp = ReactiveCommand.Create(openPlanApp);
            New = ReactiveCommand.CreateFromTask<TimeEntryStartOrigin>(createTimeEntry, canUseUserData);
            Start = ReactiveCommand.CreateFromTask<TimeEntryStartOrigin>(startTimeEntry, canUseUserData);
            Continue = ReactiveCommand.CreateFromTask<ContinueTimeEntryMode>(continueTimeEntry, canUseUserData);
            Stop = ReactiveCommand.CreateFromTask<TimeEntryStopOrigin>(stopTimeEntry, canUseUserData);
            StopContinue = ReactiveCommand.CreateFromTask(stopContinueTimeEntry, canUseUserData);
            StopStart = ReactiveCommand.CreateFromTask(stopStartTimeEntry, canUseUserData);
            SwitchMiniTimerMode = ReactiveCommand.CreateFromTask(switchMiniTimerMode, canUseUserData);
            SwitchMode = ReactiveCommand.Create<bool>(switchTimeEntryCreationMode, canUseUserData);
            ForceSync = ReactiveCommand.CreateFromObservable<ManualForceSyncOrigin, Unit>(forceSync, canUseUserData);
            OpenEditTimeEntryDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();

            // WhenAnyValue emits the current value first, and DistinctUntilChanged then passes
            // only real toggles. Each true loads a new MiniTimerViewModel, while false yields
            // null. The pipeline is cold, so each subscriber triggers its own Load calls.
            MiniTimerViewModel = this.WhenAnyValue(vm => vm.IsMiniTimerUsed)
                .DistinctUntilChanged()
                .Select(getMiniTimerViewModel);

            // Following any link of the apps menu marks the menu as visited.
            Observable.Merge(OpenWebApp.SelectUnit(), OpenMobileApps.SelectUnit(), OpenPlanApp.SelectUnit())
                .Subscribe(_ => saveAppsMenuHasBeenVisitedSetting())
                .DisposeWith(disposable);

            // The stored flag is inverted into AppsMenuHasNotBeenVisited on the main scheduler, so
            // saving it through the merge above clears the property once this stream reports the
            // change.
            interactorFactory.LocalSettings.ObserveAppsMenuHasBeenVisitedSettings().Execute()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(updateAppsMenuHasBeenVisited)
                .DisposeWith(disposable);

            // Logged-out users stop here: the subjects keep their initial null and false values,
            // defaultWorkspaceId never emits, and Email is never bound.
            if (!isLoggedIn)
                return;

            interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute()
                .Subscribe(defaultWorkspaceId.OnNext)
                .DisposeWith(disposable);

            interactorFactory.TimeEntries.ObserveRunningTimeEntry().Execute()
                .Subscribe(runningTimeEntry.OnNext)
                .DisposeWith(disposable);

            // Derived from the subject rather than the interactor, so it follows exactly what
            // runningTimeEntry holds.
            runningTimeEntry
                .Select(te => te != null)
                .Subscribe(isTimeEntryRunning.OnNext)
                .DisposeWith(disposable);

            pomodoroTimerService.IsRunning
                .Subscribe(isPomodoroRunning.OnNext)
                .DisposeWith(disposable);

            isTimeEntryRunning
                .CombineLatest(isPomodoroRunning, (isEntryRunning, isPomodoro) => isEntryRunning || isPomodoro)
                .Subscribe(isTimeEntryOrPomodoroRunning.OnNext)
                .DisposeWith(disposable);

            // Publish shares one subscription to the entries between the two selectors. Connect
            // runs only after both have subscribed, so neither misses the first list.
            var timeEntries = interactorFactory.TimeEntries.ObserveAllTimeEntriesVisibleToUser().Execute().Publish();
            timeEntries.Select(lastTimeEntryFrom).Subscribe(lastTimeEntry.OnNext).DisposeWith(disposable);
            timeEntries.Select(lastStoppedTimeEntryFrom).Subscribe(lastStoppedTimeEntry.OnNext).DisposeWith(disposable);
            timeEntries.Connect().DisposeWith(disposable);

            // Both property updates below observe on the main scheduler, because they set reactive
            // properties the UI binds to.
            var preferences = interactorFactory.Preferences.ObserveChanges().Execute()
                .ObserveOn(schedulerProvider.MainScheduler);
            preferences
                .Select(p => p.TimeEntryStartStopInputMode)
                .Subscribe(updateInputMode)
                .DisposeWith(disposable);
            preferences
                .Select(p => p.UseMiniTimer)
                .Subscribe(updateMiniTimerUsed)
                .DisposeWith(disposable);

            // A null user yields a null Email.
            interactorFactory.User.ObserveChanges().Execute()
                .Select(user => user?.Email.ToString())
                .ObserveOn(schedulerProvider.MainScheduler)
                .ToPropertyEx(this, vm => vm.Email)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// Drops the timer reference before ending every subscription held in the composite.
        /// </summary>
        public void Dispose()
        {
            timerViewModel = null;
            disposable.Dispose();
        }

        public void SetTimerViewModel(TimerViewModel timerViewModel) => this.timerViewModel = timerViewModel;

        /// <summary>
        /// Ignores pomodoro breaks and, when onlyStopped is set, any entry whose Duration has no
        /// value. It then picks the latest Start, and an empty result gives null. For entries
        /// starting at 09:00 with a duration and at 10:00 without one, the last entry is the 10:00
        /// one and the last stopped is the 09:00 one.
        /// </summary>
        private TimeEntry getLastTimeEntry(IEnumerable<TimeEntry> timeEntries, bool onlyStopped = false)
        {
            timeEntries = timeEntries.Where(te => !te.IsPomodoroBreak());
            if (onlyStopped) timeEntries = timeEntries.Where(te => te.Duration.HasValue);

            return timeEntries.Any()
                ? timeEntries.MaxBy(te => te.Start)
                : null;
        }

        private ExportImportWindowViewModel openExportImport() => rootViewModel.Load<ExportImportWindowViewModel>();

        /// <summary>
        /// Awaits an authenticated reports link from the interactor, and the command emits that
        /// link string to its subscribers.
        /// </summary>
        private async Task<string> openReports()
        {
            return await interactorFactory.Misc.GetAuthenticatedReportsLink(ExternalLinkElement.CogwheelMenuReports).Execute();
        }

        /// <summary>
        /// Works like the reports link but asks for the timer link, tagged as the web-app item of
        /// the apps menu. A returned link also marks the apps menu as visited through the merge in
        /// the constructor.
        /// </summary>
        private async Task<string> openWebApp()
        {
            return await interactorFactory.Misc.GetAuthenticatedTimerLink(ExternalLinkElement.CogwheelAppsMenuWebapp).Execute();
        }

        /// <summary>
        /// Tracks the followed-link event here, then returns a fixed address.
        /// </summary>
        private string openMobileApps()
        {
            analyticsService.Track(new ExternalLinkFollowedEvent(ExternalLinkElement.CogwheelAppsMenuMobile));
            return "https://vendor.example/track/mobile-time-tracking-app/";
        }

        private string openPlanApp()
        {
            analyticsService.Track(new ExternalLinkFollowedEvent(ExternalLinkElement.CogwheelAppsMenuPlan));
            return "https://vendor.example/plan/?utm_source=tracker&utm_medium=referral&utm_campaign=windows+app&utm_content=cogwheel+apps+menu";
        }

        /// <summary>
        /// Flips IsManualMode at once so the UI switches before the preference is written. The
        /// preference stream later sets the property again from the stored mode through
        /// updateInputMode. Shortcut use is tracked only when the call comes from the keyboard.
        /// </summary>
        private void switchTimeEntryCreationMode(bool originatesFromKeyboardShortcut)
        {
            if (originatesFromKeyboardShortcut)
            {
                analyticsService.Track(new KeyboardShortcutEvent(Analytics.KeyboardShortcut.SwitchTimeEntryCreationMode));
            }

            IsManualMode = !IsManualMode;
            var inputMode = IsManualMode ? Manual : TimeEntryStartStopInputMode.Timer;
            interactorFactory.Preferences.Update(new EditPreferencesDto
                {
                    TimeEntryStartStopInputMode = inputMode,
                })
                .Execute();
        }

        /// <summary>
        /// Opens the preferences window on its general page; the flag only decides whether a
        /// keyboard shortcut event is tracked.
        /// </summary>
        private PreferencesWindowViewModel openPreferences(bool originatesFromKeyboardShortcut)
        {
            if (originatesFromKeyboardShortcut)
            {
                analyticsService.Track(new KeyboardShortcutEvent(Analytics.KeyboardShortcut.OpenPreferences));
            }

            return rootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(
                    new PreferencesWindowViewModel.Input(isLoggedIn, (int)PreferencesWindowViewModel.InitialState.General));
        }

        /// <summary>
        /// Opens the same preferences window in its check-for-update state and tracks nothing.
        /// </summary>
        private PreferencesWindowViewModel checkForUpdates()
            => rootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(
                new PreferencesWindowViewModel.Input(isLoggedIn, (int)PreferencesWindowViewModel.InitialState.CheckForUpdate));

        private FeedbackWindowViewModel openFeedback() => rootViewModel.Load<FeedbackWindowViewModel>();

        /// <summary>
        /// The property flips before the write is awaited, so MiniTimerViewModel loads or drops the
        /// mini timer immediately. The saved preference later reaches updateMiniTimerUsed with the
        /// same value.
        /// </summary>
        private async Task switchMiniTimerMode()
        {
            IsMiniTimerUsed = !IsMiniTimerUsed;

            await interactorFactory.Preferences
                .Update(new EditPreferencesDto { UseMiniTimer = IsMiniTimerUsed })
                .Execute();
        }

        private MiniTimerViewModel getMiniTimerViewModel(bool isMiniTimerUsed)
            => isMiniTimerUsed ? rootViewModel.Load<MiniTimerViewModel>() : null;

        /// <summary>
        /// With no unsynced entities the user logs out directly; otherwise the confirmation dialog
        /// decides. A true answer only starts a full sync and awaits it. A false answer logs out
        /// with forceLogout set.
        /// </summary>
        private async Task logOut()
        {
            var entitiesCount = await interactorFactory.Misc.GetUnsyncedEntities().Execute();

            if (entitiesCount.IsEmpty)
            {
                await logoutAndNavigateToLogin();
                return;
            }

            var shouldForceLogout = await LogoutConfirmationDialog.Handle(entitiesCount)
                                                                  .GetAwaiter();

            switch (shouldForceLogout)
            {
                case true:
                    // Awaiting an observable that completes without a value throws in Rx, and
                    // forceSync can end empty when the idle state arrives first; DefaultIfEmpty
                    // turns that case into a normal completion.
                    await forceSync(LogoutConfirmation).DefaultIfEmpty();
                    break;

                case false:
                    await logoutAndNavigateToLogin(forceLogout: true);
                    break;
            }
        }

        /// <summary>
        /// Navigation to the login view happens only after the logout interactor finishes; if it
        /// throws, the exception propagates and no navigation happens.
        /// </summary>
        private async Task logoutAndNavigateToLogin(bool forceLogout = false)
        {
            await interactorFactory.User
                .Logout(LogoutSource.CogwheelMenu, forceLogout)
                .Execute();
            rootViewModel.Navigate<LoginViewModel>();
        }

        /// <summary>
        /// Has three outcomes. Manual mode opens an add dialog prefilled by the timer view model. A
        /// running entry with missing required fields opens its edit dialog with a warning instead
        /// of starting anything. Otherwise startTimeEntry runs.
        /// </summary>
        private async Task createTimeEntry(TimeEntryStartOrigin startOrigin)
        {
            if (IsManualMode)
            {
                var timeEntry = await timerViewModel.GetTimeEntryForManualMode();
                openTimeEntryDialog(timeEntry, EditTimeEntryDialogMode.AddNewTimeEntry);
                return;
            }

            if (runningTimeEntry.Value?.IsAnyRequiredFieldMissing() == true)
            {
                openTimeEntryDialog(
                    runningTimeEntry.Value,
                    EditTimeEntryDialogMode.EditExistingTimeEntry,
                    forceRequiredFieldsWarning: true,
                    errorMessage: Resources.TimerCantBeStopped);
                return;
            }

            await startTimeEntry(startOrigin);
        }

        private async Task startTimeEntry(TimeEntryStartOrigin startOrigin)
        {
            // A NonRunningTimerViewModel starts directly; any other editor type goes to the branch
            // that may create a new entry.
            var editableTimeEntry = timerViewModel.EditableTimeEntry;
            if (editableTimeEntry is not NonRunningTimerViewModel nonRunningTimer)
            {
                await stopRunningTimeEntryAndStartNewIfNeeded(startOrigin);
            }
            else
            {
                // The disclaimer is shown only while the pomodoro timer is visible, and the start
                // goes ahead afterward either way.
                if (pomodoroTimerService.IsVisible.Value)
                    pomodoroTimerService.ShowDisabledFeaturesDisclaimerIfNeeded();

                await nonRunningTimer.StartAsync(startOrigin);
            }
        }

        /// <summary>
        /// Does not call any stop itself. It reads the preferences and, unless StartShortcutMode is
        /// DoNothing, creates an entry with an empty description at the current time in the default
        /// workspace.
        /// </summary>
        private async Task stopRunningTimeEntryAndStartNewIfNeeded(TimeEntryStartOrigin startOrigin)
        {
            var preferences = await interactorFactory.Preferences.Get().Execute();

            if (preferences.StartShortcutMode != StartShortcutMode.DoNothing)
            {
                // Awaits the replayed default workspace id; before the first id has arrived, this
                // waits.
                var defaultWorkspaceId = await this.defaultWorkspaceId.Take(1);
                var dto = CreateTimeEntryDto.From(defaultWorkspaceId, "", timeService.CurrentDateTime, false);
                await interactorFactory.TimeEntries.Create(dto, startOrigin).Execute();
            }
        }

        /// <summary>
        /// Does nothing when there is no last entry. Manual mode opens an add dialog with a copy of
        /// the last entry starting now. A visible pomodoro timer continues a focus session from
        /// that entry. Otherwise the interactor continues the entry by id.
        /// </summary>
        private async Task continueTimeEntry(ContinueTimeEntryMode origin)
        {
            if (lastTimeEntry.Value == null) return;

            if (IsManualMode)
            {
                var timeEntry = getContinueTimeEntryForManualMode(lastTimeEntry.Value);
                openTimeEntryDialog(timeEntry, EditTimeEntryDialogMode.AddNewTimeEntry);
                return;
            }

            if (pomodoroTimerService.IsVisible.Value)
            {
                pomodoroTimerService.ShowDisabledFeaturesDisclaimerIfNeeded();
                var timeEntryToContinue = ContinuePomodoroTimeEntryDto.From(lastTimeEntry.Value, CogwheelMenu);
                pomodoroTimerService.ContinueFocus(timeEntryToContinue);
                return;
            }

            await interactorFactory.TimeEntries.Continue(lastTimeEntry.Value.Id, origin).Execute();
        }

        /// <summary>
        /// A running pomodoro session is skipped rather than stopped, even when a time entry also
        /// runs. An entry missing required fields opens its edit dialog instead of being stopped.
        /// </summary>
        private async Task stopTimeEntry(TimeEntryStopOrigin stopOrigin)
        {
            if (isPomodoroRunning.Value)
            {
                await timerViewModel.SkipRunningPomodoroSession.Execute();
                return;
            }

            if (runningTimeEntry.Value?.IsAnyRequiredFieldMissing() == true)
            {
                openTimeEntryDialog(
                    runningTimeEntry.Value,
                    EditTimeEntryDialogMode.EditExistingTimeEntry,
                    forceRequiredFieldsWarning: true,
                    errorMessage: Resources.TimerCantBeStopped);
                return;
            }

            await timerViewModel.Stop.Execute(stopOrigin);
        }

        /// <summary>
        /// One shortcut acts as a toggle: while an entry or pomodoro runs it stops with a keyboard
        /// origin, otherwise it continues the last entry.
        /// </summary>
        private async Task stopContinueTimeEntry()
        {
            if (isTimeEntryOrPomodoroRunning.Value)
            {
                await stopTimeEntry(TimeEntryStopOrigin.Keyboard);
                return;
            }

            await continueTimeEntry(ContinueTimeEntryMode.KeyboardShortcutContinue);
        }

        /// <summary>
        /// Same toggle as stopContinueTimeEntry, but the idle branch goes through createTimeEntry,
        /// so the manual-mode and required-field checks apply.
        /// </summary>
        private async Task stopStartTimeEntry()
        {
            if (isTimeEntryOrPomodoroRunning.Value)
            {
                await stopTimeEntry(TimeEntryStopOrigin.Keyboard);
                return;
            }

            await createTimeEntry(TimeEntryStartOrigin.KeyboardShortcutNew);
        }

        private IObservable<Unit> forceSync(ManualForceSyncOrigin manualForceSyncOrigin)
        {
            // Completes on the first synced, offline or failed progress value, which ends the sync
            // observable below so callers awaiting it never wait past the point the sync manager
            // settles, even when offline.
            var idleState = syncManager.ProgressObservable
                .Where(p => p is Synced or OfflineModeDetected or Failed)
                .SelectValue(Unit.Default)
                .Take(1);

            // Analytics are tracked once per value the sync trigger emits, not on subscription, so
            // a trigger that emits nothing before the idle state records no event.
            return interactorFactory.Sync.TriggerFullSync().Execute()
                .Do(_ => trackAnalytics(manualForceSyncOrigin))
                .TakeUntil(idleState);
        }

        private void trackAnalytics(ManualForceSyncOrigin manualForceSyncOrigin)
        {
            analyticsService.Track(new ManualForceSyncTriggeredEvent(manualForceSyncOrigin));

            // Only the F5 and Ctrl+R origins count as keyboard shortcuts; every other origin
            // records the force-sync event alone.
            var keyboardShortcut = manualForceSyncOrigin switch
            {
                F5Shortcut => KeyboardShortcut.SyncF5,
                CtrlRShortcut => KeyboardShortcut.SyncCtrlR,
                _ => (KeyboardShortcut?)null
            };

            if (keyboardShortcut != null)
            {
                analyticsService.Track(new KeyboardShortcutEvent(keyboardShortcut.Value));
            }
        }

        /// <summary>
        /// Fire-and-forget: the interaction is subscribed without waiting, so callers return before
        /// the dialog closes and its result is dropped. The dialog opens with no extra ids and with
        /// focus on the start time.
        /// </summary>
        private void openTimeEntryDialog(
            TimeEntry timeEntry,
            EditTimeEntryDialogMode mode,
            bool forceRequiredFieldsWarning = false,
            string errorMessage = null
        )
        {
            var input = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                Array.Empty<long>(),
                DeferUpdates: false,
                EditTimeEntryUiElement.StartTime,
                mode,
                TrackScreenVisitedEvent: true,
                ForceRequiredFieldsWarning: forceRequiredFieldsWarning,
                AdditionalErrorMessage: errorMessage
            );

            OpenEditTimeEntryDialog.Handle(input).Subscribe();
        }

        /// <summary>
        /// Builds a draft entry for the add dialog with long.MinValue ids, zero duration and no
        /// invitees. It copies the last entry's description, billing, workspace, project, task and
        /// tags. Start is rounded down to the minute while at keeps the exact time, so at 10:37:45
        /// start becomes 10:37:00.
        /// </summary>
        private TimeEntry getContinueTimeEntryForManualMode(TimeEntry lastTimeEntry)
        {
            return new TimeEntry(
                id: long.MinValue,
                serverId: null,
                at: timeService.CurrentDateTime,
                description: lastTimeEntry.Description,
                start: timeService.CurrentDateTime.RoundDownToMinute(),
                duration: 0,
                isBillable: lastTimeEntry.IsBillable,
                workspaceId: lastTimeEntry.WorkspaceId,
                workspace: lastTimeEntry.Workspace,
                projectId: lastTimeEntry.ProjectId,
                project: lastTimeEntry.Project,
                taskId: lastTimeEntry.TaskId,
                task: lastTimeEntry.Task,
                userServerId: long.MinValue,
                tagsIds: lastTimeEntry.TagsIds,
                tags: lastTimeEntry.Tags,
                invitees: Array.Empty<UserAccount>(),
                isInaccessible: false,
                isDeleted: false,
                serverDeletedAt: null,
                syncStatus: SyncStatus.InSync,
                lastSyncErrorMessage: null);
        }

        private void saveAppsMenuHasBeenVisitedSetting() => localSettings.AppsMenuHasBeenVisited.Save(true);

        private TimeEntry lastTimeEntryFrom(IEnumerable<TimeEntry> tes) => getLastTimeEntry(tes, false);

        private TimeEntry lastStoppedTimeEntryFrom(IEnumerable<TimeEntry> tes) => getLastTimeEntry(tes, true);

        /// <summary>
        /// Any input mode other than Manual counts as timer mode.
        /// </summary>
        private void updateInputMode(TimeEntryStartStopInputMode inputMode) => IsManualMode = inputMode == Manual;

        private void updateMiniTimerUsed(bool useMiniTimer) => IsMiniTimerUsed = useMiniTimer;

        private void updateAppsMenuHasBeenVisited(bool appsMenuHasBeenVisited) => AppsMenuHasNotBeenVisited = !appsMenuHasBeenVisited;
    }
}
