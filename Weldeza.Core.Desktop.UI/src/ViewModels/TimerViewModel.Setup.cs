/*
 * Builds the timer view model's behaviour. The constructor creates the subjects behind the public
 * observables, the commands and the dialog interactions. On activation it subscribes to the
 * running entry, the selected workspace, the preferences and the pomodoro service. Each running
 * entry goes into runningTimeEntry, which drives isRunning, the editor swap in
 * updateEditableTimeEntryViewModel and the duration editor. The workspace chosen in the current
 * editor's project dropdown feeds the favorites and split permission checks. The helper methods
 * build a manual-mode entry, pin a favorite, and delete or split the running entry, reading
 * runningTimeEntry.Value when they run.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Extensions;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public partial class TimerViewModel : ReactiveObject
    {
        /// <summary>
        /// Values sent through FocusOnProperty to tell the view which input to focus; the shown
        /// code only ever sends Description.
        /// </summary>
        public enum FocusedProperty
        {
            None,
            Description,
            Duration,
            Control
        }

        /// <summary>
        /// Only sets up streams and commands; the subscriptions that fill runningTimeEntry and the
        /// workspace flags start in WhenActivated, so before activation isRunning stays false and
        /// runningTimeEntry stays null.
        /// </summary>
        public TimerViewModel(
            IRootViewModel rootViewModel,
            Relay<ButtonsPosition> buttonsPosition,
            IInteractorFactory interactorFactory,
            ILocalSettings localSettings,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            IShutdownDetectionService shutdownDetectionService,
            IOnboardingService onboardingService,
            IPomodoroTimerService pomodoroTimerService,
            Relay<VisualMode> lastInteractionVisualMode,
            Input input)
        {
            this.rootViewModel = rootViewModel;
            this.onboardingService = onboardingService;
            this.timeService = timeService;
            this.pomodoroTimerService = pomodoroTimerService;
            this.interactorFactory = interactorFactory;

            Mode = input.Mode;
            LastInteractionTimerViewContainer = lastInteractionVisualMode;

            resetStartStopButton = new Subject<Unit>();
            isRunning = new BehaviorSubject<bool>(false);
            runningTimeEntry = new BehaviorSubject<TimeEntry>(null);
            isPomodoroTimerRunning = new BehaviorSubject<bool>(false);
            // Used later in two ways: as the WithLatestFrom fallback when the dropdown has no
            // workspace, and through Take(1) in GetTimeEntryForManualMode.
            defaultWorkspaceId = interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute();
            // Both editors are loaded once here and reused; updateEditableTimeEntryViewModel only
            // switches between these two instances.
            nonRunningTimer = rootViewModel.Load<NonRunningTimerViewModel, NonRunningTimerViewModel.Input>(
                new NonRunningTimerViewModel.Input(EntityCreationOrigin.Timer));
            editableRunningTimeEntry = rootViewModel.Load<EditableTimeEntryViewModel, EditableTimeEntryViewModel.Input>(
                new EditableTimeEntryViewModel.Input(EntityCreationOrigin.Timer));

            focusOnProperty = new Subject<FocusedProperty>();
            // Plain Subjects do not replay, so a view that subscribes late sees nothing until the
            // current workspace emits again.
            areFavoritesAvailable = new Subject<bool>();
            isSplitTimeEntryAvailable = new Subject<bool>();

            ResetStartStopButton = resetStartStopButton.AsObservable();
            IsRunning = isRunning.AsObservable();
            FocusOnProperty = focusOnProperty.AsObservable();
            AreFavoritesAvailable = areFavoritesAvailable.AsObservable();
            IsSplitTimeEntryAvailable = isSplitTimeEntryAvailable.AsObservable();
            IsPomodoroTimerRunning = isPomodoroTimerRunning.AsObservable();

            var isManualMode = interactorFactory.Preferences.ObserveChanges().Execute()
                .Select(preferences => preferences.TimeEntryStartStopInputMode == TimeEntryStartStopInputMode.Manual)
                .ObserveOn(schedulerProvider.MainScheduler);

            IsManualInputMode = isManualMode;
            // CombineLatest waits for both sources; isRunning emits false at once, so the first
            // value comes with the first preferences value, e.g. running true and manual false
            // gives false, which hides the mode switch.
            IsTimerModeVisible = isRunning
                .CombineLatest(isManualMode, (running, manualMode) => !running || manualMode);

            editableTimeEntrySubscriptions = new CompositeDisposable();

            OpenEditTimeEntryDialog =
                new ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>(
                    dialogInput => rootViewModel.Load<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>(dialogInput));

            OpenSplitDialog =
                new ViewModelInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput>(
                    (dialogInput) => rootViewModel.Load<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput>(dialogInput));

            // StartWith(false) keeps the gated commands disabled until the running editor reports
            // a state; after that they are enabled when the state is null or its IsValid equals
            // true.
            var isStartStopAvailable = editableRunningTimeEntry
                .State
                .Select(state => state == null || state.IsValid.Equals(true))
                .StartWith(false);

            StartStop = ReactiveCommand.CreateFromObservable(startStop, isStartStopAvailable);

            // Stop has no availability gate, so a running entry can be stopped even while the
            // editor state is invalid.
            Stop = ReactiveCommand.CreateFromObservable<TimeEntryStopOrigin, Unit>(stop);
            Start = ReactiveCommand.CreateFromObservable<TimeEntryStartOrigin, Unit>(start, isStartStopAvailable);
            StartAndFocusDescription =
                ReactiveCommand.CreateFromObservable<TimeEntryStartOrigin, Unit>(startAndFocusDescription, isStartStopAvailable);
            SwitchMode = ReactiveCommand.CreateFromTask<TimeEntryStartStopInputMode>(switchTimeEntryCreationMode);
            Delete = ReactiveCommand.CreateFromTask(deleteTimeEntry);
            // The entry is read when the command runs, not when it is built, and the dialog opens
            // in edit-existing mode for that entry's id alone.
            OpenEditTimeEntryDialogCommand = ReactiveCommand.CreateFromObservable(() =>
                OpenEditTimeEntryDialog.Handle(new EditTimeEntryDialogViewModelInput(
                    this.runningTimeEntry.Value,
                    new[] { this.runningTimeEntry.Value.Id },
                    false,
                    EditTimeEntryUiElement.Description,
                    EditTimeEntryDialogMode.EditExistingTimeEntry)));
            ManualAddEntryCommand = ReactiveCommand.CreateFromTask(manualAddEntry);

            // A mini timer wraps its buttons while an entry runs; the normal timer shares the
            // position the view reports with every other normal timer.
            ButtonsPositionRelay = Mode == VisualMode.Mini ? new BehaviorRelay<ButtonsPosition>(ButtonsPosition.SameLine, isRunning
                .Select(running => running ? ButtonsPosition.Wrapped : ButtonsPosition.SameLine)
                .AsDriver(ButtonsPosition.SameLine, schedulerProvider))
                : buttonsPosition;

            // Skipping is delegated entirely to the pomodoro service.
            SkipRunningPomodoroSession = ReactiveCommand.CreateFromTask(pomodoroTimerService.SkipRunningSession);

            // The duration editor edits the running entry; with nothing running it gets no view
            // model.
            EditRunningTimeEntry = runningTimeEntry
                .DistinctUntilChanged(te => te?.Id)
                .Select(getEditRunningTimeEntryViewModel)
                .ObserveOn(schedulerProvider.MainScheduler);

            // Each progress tick is formatted as a duration string with DurationFormat.Improved.
            PomodoroProgressTime = pomodoroTimerService.ProgressTime
                .Select(time => time.ToFormattedString(DurationFormat.Improved));

            PinAsFavoriteCommand = ReactiveCommand.CreateFromTask(pinAsFavorite);

            SplitTimeEntryCommand = ReactiveCommand.CreateFromTask(splitTimeEntry);

            TimerOnboardingViewModel = new TimerOnboardingViewModel(onboardingService);

            FavoriteMissingDescriptionAndProjectDialog =
                new FavoriteMissingDescriptionAndProjectDialogInteraction();

            FavoriteAlreadyExistsDialog =
                new FavoriteAlreadyExistsDialogInteraction();

            SplitTimeEntryRestrictionDialog = new SplitTimeEntryRestrictionDialogInteraction();

            // A fresh CompositeDisposable per activation holds the current editor's subscriptions,
            // so deactivation disposes them together with the other activation subscriptions.
            this.WhenActivated(disposables =>
            {
                editableTimeEntrySubscriptions = new CompositeDisposable();
                editableTimeEntrySubscriptions.DisposeWith(disposables);

                // Shows the non-running editor first; the running-entry subscription below skips
                // leading nulls, so it does not redo this step.
                updateEditableTimeEntryViewModel(null);

                // The running entry drives both the running flag and the editor shown.
                interactorFactory.TimeEntries
                    .ObserveRunningTimeEntry()
                    .Execute()
                    .Subscribe(runningTimeEntry.OnNext)
                    .DisposeWith(disposables);

                // DistinctUntilChanged means isRunning emits only when the flag flips, not for
                // each new entry.
                runningTimeEntry
                    .Select(te => te != null)
                    .DistinctUntilChanged()
                    .Subscribe(isRunning.OnNext)
                    .DisposeWith(disposables);

                // The result is used both as the sink for the selected workspace id and as the
                // source for the two feature checks below.
                var currentWorkspace = interactorFactory
                    .Workspaces
                    .ObserveCurrentWorkspaceId()
                    .Execute();
                // Switch follows only the dropdown of the editor that is current now; a null
                // workspace falls back to the latest default id, and selections made before
                // defaultWorkspaceId first emits are dropped by WithLatestFrom.
                this.WhenAnyValue(vm => vm.EditableTimeEntry)
                    .WhereNotNull()
                    .Select(vm => vm.ProjectDropDown.WhenAnyValue(d => d.SelectedWorkspace))
                    .Switch()
                    .WithLatestFrom(this.defaultWorkspaceId, (workspace, defaultId) => workspace?.Id ?? defaultId)
                    .Subscribe(currentWorkspace)
                    .DisposeWith(disposables);

                // Keyed on Id, so edits to the same entry do not rebuild the editor; a null after
                // a real entry (a stop) still passes and swaps back to the non-running editor.
                this.runningTimeEntry
                    .DistinctUntilChanged(te => te?.Id)
                    .SkipWhile(te => te == null)
                    .ObserveOn(schedulerProvider.MainScheduler)
                    .Subscribe(updateEditableTimeEntryViewModel)
                    .DisposeWith(disposables);

                // The entry is stopped only when the user has asked for it in the preferences.
                shutdownDetectionService
                    .ShutdownEvents
                    .WithLatestFrom(interactorFactory.Preferences.ObserveChanges().Execute(), (_, preferences) => preferences.StopEntryOnShutdown)
                    .Where(stopEntryOnShutdown => stopEntryOnShutdown)
                    .SubscribeOn(schedulerProvider.MainScheduler)
                    .Subscribe(
                        _ => onShutdown(shutdownDetectionService)
                    ).DisposeWith(disposables);
                
                // Switch drops a pending permission answer for a workspace the user has already
                // left.
                currentWorkspace
                    .Select(getAreFavoritesAvailableForWorkspace)
                    .Switch()
                    .Subscribe(areFavoritesAvailable)
                    .DisposeWith(disposables);

                currentWorkspace
                    .Select(getIsSplitTimeEntryAvailableForWorkspace)
                    .Switch()
                    .Subscribe(isSplitTimeEntryAvailable)
                    .DisposeWith(disposables);

                // The pomodoro running flag is copied into a BehaviorSubject so deleteTimeEntry
                // can read it synchronously through Value.
                pomodoroTimerService.IsRunning.Subscribe(this.isPomodoroTimerRunning).DisposeWith(disposables);
            });
        }
    
        /// <summary>
        /// Builds an unsaved entry for manual mode from the preferences' default project and task.
        /// Each lookup is skipped when its id is null, and the method never returns null.
        /// </summary>
        public async Task<TimeEntry> GetTimeEntryForManualMode()
        {
            var preferences = await interactorFactory.Preferences.Get().Execute();

            var defaultProjectId = preferences.DefaultProjectSettings.ProjectId;
            var defaultProject = defaultProjectId is not null
                ? await interactorFactory.Projects.GetById(defaultProjectId.Value).Execute()
                : null;

            var defaultTaskId = preferences.DefaultProjectSettings.TaskId;
            var defaultTask = defaultTaskId is not null
                ? await interactorFactory.Tasks.GetById(defaultTaskId.Value).Execute()
                : null;

            // The default project's workspace takes precedence; without a default project, the
            // first value of defaultWorkspaceId is awaited.
            var defaultWorkspaceId = defaultProject is not null
                ? defaultProject.WorkspaceId
                : await this.defaultWorkspaceId.Take(1);

            // The entry always lasts 1800 seconds and ends at the rounded current time; if that
            // rounding gives 14:05, the entry starts at 13:35.
            return new TimeEntry(
                id: long.MinValue,
                serverId: null,
                at: timeService.CurrentDateTime,
                description: string.Empty,
                start: timeService.CurrentDateTime.RoundDownToMinute().AddMinutes(-30),
                duration: (long)TimeSpan.FromMinutes(30).TotalSeconds,
                isBillable: false,
                workspaceId: defaultWorkspaceId,
                workspace: null,
                projectId: defaultProject?.Id,
                project: defaultProject,
                taskId: defaultTask?.Id,
                task: defaultTask,
                userServerId: long.MinValue,
                tagsIds: ImmutableList<long>.Empty,
                tags: ImmutableList<Tag>.Empty,
                invitees: Array.Empty<UserAccount>(),
                isInaccessible: false,
                isDeleted: false,
                serverDeletedAt: null,
                syncStatus: SyncStatus.InSync,
                lastSyncErrorMessage: null);
        }

        /// <summary>
        /// Pins the running entry; on success nothing more happens, and on failure the handler
        /// decides whether a dialog is shown.
        /// </summary>
        private async Task pinAsFavorite()
        {
            var favoriteDto = CreateFavoriteDto.FromTimeEntry(runningTimeEntry.Value, FavoriteCreationOrigin.TimerMenu);
            var result = await interactorFactory.Favorites.Create(favoriteDto).Execute();
            if (result.IsSuccess) return;
            await handleFavoriteCreationError(result);
        }

        /// <summary>
        /// Only EmptyFavorite and FavoriteAlreadyExists show a dialog and return its result; any
        /// other failure returns null without any UI.
        /// </summary>
        private async Task<bool?> handleFavoriteCreationError(Result<Favorite, CreateFavoriteFailure> result)
        {
            var failure = result.Error;
            return failure switch
            {
                CreateFavoriteFailure.EmptyFavorite => await FavoriteMissingDescriptionAndProjectDialog.Handle(),
                CreateFavoriteFailure.FavoriteAlreadyExists => await FavoriteAlreadyExistsDialog.Handle(),
                _ => null
            };
        }
        /// <summary>
        /// A workspace that raises MissingEntityException counts as lacking the feature; other
        /// exceptions are not caught here.
        /// </summary>
        private IObservable<bool> getAreFavoritesAvailableForWorkspace(long id)
            => interactorFactory.Workspaces.IsFeaturePermissionAvailable(id, Feature.Favorites).Execute().ToObservable()
                .Catch<bool, MissingEntityException>(_ => Observable.Return<bool>(false));

        private IObservable<bool> getIsSplitTimeEntryAvailableForWorkspace(long id)
            => interactorFactory.Workspaces.IsFeaturePermissionAvailable(id, Feature.SplitTimeEntry).Execute().ToObservable()
                .Catch<bool, MissingEntityException>(_ => Observable.Return<bool>(false));

        /// <summary>
        /// Duration and id are read before the pomodoro confirmation, so the seconds logged cover
        /// the time from start up to the menu action, e.g. a start at 9:00 and a delete at 9:25
        /// gives 1500.
        /// </summary>
        private async Task deleteTimeEntry()
        {
            var duration = (long)(timeService.CurrentDateTime - runningTimeEntry.Value.Start).TotalSeconds;
            var timeEntryId = runningTimeEntry.Value.Id;
            
            // With a pomodoro session running, the user must confirm ending it; declining leaves
            // both the session and the entry untouched.
            if (isPomodoroTimerRunning.Value)
            {
                var isConfirmed = await pomodoroTimerService.StopSession(true);
                if (!isConfirmed) return;
            }

            await interactorFactory
                .TimeEntries
                .Delete(
                    new[] { timeEntryId },
                    TimeEntryDeleteOrigin.TimerMenu,
                    duration,
                    EntityIdType.Local
                ).Execute();
        }

        /// <summary>
        /// Entries shorter than Constants.MinSplitTimeEntryDuration only get the restriction
        /// dialog; otherwise the split dialog opens without the command waiting for its result.
        /// </summary>
        private async Task splitTimeEntry()
        {
            var timeEntryDuration = runningTimeEntry.Value.GetOrCalculateDuration(timeService.CurrentDateTime);
            if (timeEntryDuration < Constants.MinSplitTimeEntryDuration)
            {
                await SplitTimeEntryRestrictionDialog.Handle();
                return;
            }
            
            var splitTimeEntryViewModelInput = new SplitTimeEntryDialogViewModelInput(
                runningTimeEntry.Value,
                SplitTimeEntryOrigin.TimerMenu);

            OpenSplitDialog.Handle(splitTimeEntryViewModelInput)
                .Subscribe();
        }
    }
}
