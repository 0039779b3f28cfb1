/*
 * Declares the timer view model's state and its start, stop and editor-swap logic. Every start
 * path goes through startAsync, which works only while the non-running editor is current.
 * startAsync pushes the new entry into runningTimeEntry at once, so isRunning flips without
 * waiting for the interactor stream. Stopping forwards the origin to the running editor's Stop
 * subject. updateEditableTimeEntryViewModel swaps the current editor and its subscriptions
 * together. On shutdown, a running entry is stopped on a background task while the shutdown
 * service is asked to wait.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Analytics;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public partial class TimerViewModel : ReactiveObject, ILoadableViewModel<TimerViewModel.Input>, IActivatableViewModel
    {
        /// <summary>
        /// Where the timer's buttons sit; a mini timer switches to Wrapped while an entry runs.
        /// </summary>
        public enum ButtonsPosition
        {
            SameLine,
            Wrapped
        }

        /// <summary>
        /// Mini changes the start origin reported by StartStop and how the buttons position is
        /// derived.
        /// </summary>
        public enum VisualMode
        {
            Normal,
            Mini
        }

        public record Input(VisualMode Mode);

        public VisualMode Mode { get; private set; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        // Output subjects.
        private readonly Subject<Unit> resetStartStopButton;
        /// <summary>
        /// Emits workspace ids; read lazily, never through a cached value.
        /// </summary>
        private readonly IObservable<long> defaultWorkspaceId;
        private readonly BehaviorSubject<bool> isRunning;
        /// <summary>
        /// Null while nothing runs; filled both by the interactor's running-entry stream and
        /// directly by startAsync.
        /// </summary>
        private readonly BehaviorSubject<TimeEntry> runningTimeEntry;
        private readonly Subject<FocusedProperty> focusOnProperty;
        private readonly Subject<bool> areFavoritesAvailable;
        private readonly Subject<bool> isSplitTimeEntryAvailable;

        private readonly NonRunningTimerViewModel nonRunningTimer;
        private readonly EditableTimeEntryViewModel editableRunningTimeEntry;
        /// <summary>
        /// Not readonly because each activation replaces it with a new collection.
        /// </summary>
        private CompositeDisposable editableTimeEntrySubscriptions;

        public ReactiveCommand<TimeEntryStartOrigin, Unit> Start { get; }
        public ReactiveCommand<TimeEntryStopOrigin, Unit> Stop { get; }
        public ReactiveCommand<Unit, Unit> StartStop { get; }
        public ReactiveCommand<TimeEntryStartOrigin, Unit> StartAndFocusDescription { get; }
        public ReactiveCommand<TimeEntryStartStopInputMode, Unit> SwitchMode { get; }
        public ReactiveCommand<Unit, Unit> Delete { get; }
        public ReactiveCommand<Unit, Unit> SkipRunningPomodoroSession { get; }

        public IObservable<Unit> ResetStartStopButton { get; }
        public IObservable<bool> IsRunning { get; }
        public IObservable<FocusedProperty> FocusOnProperty { get; }

        /// <summary>
        /// [Reactive] raises change notifications, so the WhenAnyValue in the constructor
        /// re-targets the project dropdown on each swap.
        /// </summary>
        [Reactive] public IEditableTimeEntryViewModel EditableTimeEntry { get; private set; }
        public IObservable<bool> IsManualInputMode { get; }
        public IObservable<bool> IsTimerModeVisible { get; }
        public IObservable<bool> AreFavoritesAvailable { get; }
        public IObservable<bool> IsSplitTimeEntryAvailable { get; }

        /// <summary>
        /// Emits null when nothing runs, otherwise a dialog view model for the running entry.
        /// </summary>
        public IObservable<EditTimeEntryDialogViewModel> EditRunningTimeEntry { get; }

        private readonly BehaviorSubject<bool> isPomodoroTimerRunning;
        public IObservable<bool> IsPomodoroTimerRunning { get; }
        public IObservable<string> PomodoroProgressTime { get; }

        private readonly IRootViewModel rootViewModel;
        private readonly IOnboardingService onboardingService;
        private readonly ITimeService timeService;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IInteractorFactory interactorFactory;

        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditTimeEntryDialog { get; }
        public ViewModelInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput> OpenSplitDialog { get; }

        public ReactiveCommand<Unit, Unit> OpenEditTimeEntryDialogCommand { get; }
        public ReactiveCommand<Unit, Unit> ManualAddEntryCommand { get; }

        public IRelay<ButtonsPosition> ButtonsPositionRelay { get; }

        public TimerOnboardingViewModel TimerOnboardingViewModel { get; }

        public FavoriteAlreadyExistsDialogInteraction FavoriteAlreadyExistsDialog { get; }

        public FavoriteMissingDescriptionAndProjectDialogInteraction FavoriteMissingDescriptionAndProjectDialog { get; }

        public SplitTimeEntryRestrictionDialogInteraction SplitTimeEntryRestrictionDialog { get; }

        public ReactiveCommand<Unit, Unit> PinAsFavoriteCommand { get; }

        public ReactiveCommand<Unit, Unit> SplitTimeEntryCommand { get; }

        public Relay<VisualMode> LastInteractionTimerViewContainer { get; }

        /// <summary>
        /// Unlike OpenEditTimeEntryDialogCommand, this passes no dialog mode, so the dialog's own
        /// default mode applies.
        /// </summary>
        private EditTimeEntryDialogViewModel getEditRunningTimeEntryViewModel(TimeEntry timeEntry)
        {
            if (timeEntry == null)
                return null;

            var input = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                new[] { timeEntry.Id },
                false,
                EditTimeEntryUiElement.Description
            );

            return rootViewModel
                .Load<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>(input);
        }

        public void FocusDescription()
            => focusOnProperty.OnNext(FocusedProperty.Description);

        /// <summary>
        /// Opens the add dialog with an empty id list and AddNewTimeEntry mode, so the built entry
        /// is created as new rather than edited; the dialog result is not awaited.
        /// </summary>
        private async Task manualAddEntry()
        {
            var timeEntry = await GetTimeEntryForManualMode();
            if (timeEntry == null) return;

            var input = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                Array.Empty<long>(),
                false,
                EditTimeEntryUiElement.Description,
                EditTimeEntryDialogMode.AddNewTimeEntry
            );

            OpenEditTimeEntryDialog.Handle(input)
                .Subscribe();
        }

        /// <summary>
        /// With nothing running, the method returns without asking the shutdown service to wait.
        /// </summary>
        private void onShutdown(IShutdownDetectionService shutdownDetection)
        {
            if (runningTimeEntry.Value == null)
                return;

            stopRunningTimeEntryOnShutdown();
            shutdownDetection.WaitWithShutdownUntilTimeEntryIsStopped();
        }

        /// <summary>
        /// The stop runs on the thread pool and is not awaited, so the caller moves straight on to
        /// the shutdown wait.
        /// </summary>
        private void stopRunningTimeEntryOnShutdown()
        {
            Task.Run(() =>
            {
                interactorFactory.TimeEntries
                    .StopRunningTimeEntry(TimeEntryStopOrigin.SystemShutdown, false).Execute();
            });
        }

        /// <summary>
        /// The editor is switched first, then Clear disposes the previous editor's subscriptions
        /// before the new editor's subscriptions are added, so at most one editor's set stays live.
        /// </summary>
        private void updateEditableTimeEntryViewModel(TimeEntry timeEntry)
        {
            var newEditableTimeEntry = timeEntry != null
                ? editableRunningTimeEntry as IEditableTimeEntryViewModel
                : nonRunningTimer as IEditableTimeEntryViewModel;

            EditableTimeEntry = newEditableTimeEntry;

            editableTimeEntrySubscriptions.Clear();
            editableTimeEntrySubscriptions.Add(
                timeEntry == null
                    ? nonRunningTimer.InitializeSubscriptions()
                    : editableRunningTimeEntry.BindToTimeEntry(timeEntry));
        }

        /// <summary>
        /// Returns null without starting when the running editor is current, so a double press
        /// cannot start a second entry.
        /// </summary>
        private async Task<TimeEntry> startAsync(TimeEntryStartOrigin startOrigin)
        {
            var runningViewModel = EditableTimeEntry;
            if (runningViewModel is not NonRunningTimerViewModel nonRunningTimer)
                return null;

            if (pomodoroTimerService.IsVisible.Value)
                pomodoroTimerService.ShowDisabledFeaturesDisclaimerIfNeeded();

            var timeEntry = await nonRunningTimer.StartAsync(startOrigin);
            // A failed or cancelled start resets the start/stop button, which the view may already
            // have toggled.
            if (timeEntry == null)
            {
                resetStartStopButton.OnNext(Unit.Default);
            }

            // Pushing the entry here flips isRunning and swaps editors at once, before the
            // interactor's own stream reports it.
            if (timeEntry != null)
                runningTimeEntry.OnNext(timeEntry);

            return timeEntry;
        }
        
        private IObservable<Unit> stop(TimeEntryStopOrigin stopOrigin)
        {
            // When the non-running editor is current there is nothing to stop, and the call still
            // completes with one Unit.
            if (EditableTimeEntry is not EditableTimeEntryViewModel runningViewModel)
                return Observable.Return(Unit.Default);

            runningViewModel.Stop.OnNext(stopOrigin);

            // Only the timer's stop button counts toward basic onboarding; other stop origins are
            // not reported.
            if (stopOrigin == TimeEntryStopOrigin.TimerStopButton)
                onboardingService.BasicOnboarding.ReportStopButtonClicked();

            return Observable.Return(Unit.Default);
        }
 
        private IObservable<Unit> start(TimeEntryStartOrigin startOrigin)
            => startAsync(startOrigin).ToObservable().SelectUnit();

        private IObservable<Unit> startAndFocusDescription(TimeEntryStartOrigin startOrigin)
            => startAsync(startOrigin)
                .ToObservable()
                .SelectUnit()
                .Do(_ => focusOnProperty.OnNext(FocusedProperty.Description));

        /// <summary>
        /// Decides from isRunning.Value at call time: a stop uses TimerStopButton, and a start uses
        /// the mini or normal play-button origin according to Mode.
        /// </summary>
        private IObservable<Unit> startStop()
        {
            if (isRunning.Value)
                return stop(TimeEntryStopOrigin.TimerStopButton);

            var startOrigin = Mode == VisualMode.Mini
                ? TimeEntryStartOrigin.MiniTimerPlayButton
                : TimeEntryStartOrigin.TimerPlayButton;
            return start(startOrigin);
        }

        /// <summary>
        /// Writes only when the mode actually changes, and the update carries just the input-mode
        /// field.
        /// </summary>
        private async Task switchTimeEntryCreationMode(TimeEntryStartStopInputMode inputMode)
        {
            var preferences = await interactorFactory.Preferences.Get().Execute();
            if (inputMode == preferences.TimeEntryStartStopInputMode)
                return;

            await interactorFactory
                .Preferences
                .Update(new EditPreferencesDto
                {
                    TimeEntryStartStopInputMode = inputMode
                })
                .Execute();
        }
    }
}
