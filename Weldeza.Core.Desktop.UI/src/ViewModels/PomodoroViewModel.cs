/*
 * Backs the pomodoro tab. Timer state, elapsed time and progress come from the timer service and
 * are moved to the main scheduler, and the user's actions become commands that forward to that
 * service; starting focus is the one command that may ask for confirmation first. One preferences
 * stream hides the tab when the feature is off and feeds the sounds toggle. Each activation tracks
 * whether a time entry is running, keeps the sounds setting in step with preferences in both
 * directions and marks the timer visible, and deactivation marks it hidden again.
 */
using System;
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
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class PomodoroViewModel : ReactiveObject, ITabViewModel, ILoadableViewModel, IActivatableViewModel
    {
        private readonly RootViewModel rootViewModel;
        private readonly IPomodoroTimerService pomodoroTimerService;
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Keeps the latest running-entry flag so startFocus can read it without subscribing; it
        /// starts false, so before the first answer after activation, starting focus skips the
        /// confirmation.
        /// </summary>
        private readonly BehaviorSubject<bool> isTimeEntryRunning;
        /// <summary>
        /// The same stream feeds both the hide-tab subscription made in the constructor and the
        /// sounds subscription made again on each activation.
        /// </summary>
        private readonly IObservable<Weldeza.Shared.Models.Preferences> preferences;

        public string Header => Resources.Pomodoro;

        public ViewModelActivator Activator { get; }

        public ReactiveCommand<Unit, Unit> StartFocus { get; }
        public ReactiveCommand<Unit, Unit> StopFocus { get; }
        public ReactiveCommand<Unit, Unit> StartBreak { get; }
        public ReactiveCommand<Unit, Unit> SkipBreak { get; }
        public ReactiveCommand<Unit, bool> StopSession { get; }
        public ReactiveCommand<Unit, PreferencesWindowViewModel> OpenPreferences { get; }
        public PomodoroStartNewSessionConfirmationDialogInteraction PomodoroStartNewSessionConfirmationDialog { get; }
        public IObservable<PomodoroState> CurrentState { get; }
        public IObservable<TimeSpan> ProgressTime { get; }
        public IObservable<double> ProgressPercentage { get; }

        [Reactive]
        public bool SoundsEnabled { get; set; }

        [Reactive]
        public bool IsHidden { get; private set; }

        public PomodoroViewModel(
            RootViewModel rootViewModel,
            IPomodoroTimerService pomodoroTimerService,
            IInteractorFactory interactorFactory,
            ISchedulerProvider schedulerProvider,
            IAnalyticsService analyticsService)
        {
            this.rootViewModel = rootViewModel;
            this.pomodoroTimerService = pomodoroTimerService;
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;

            isTimeEntryRunning = new BehaviorSubject<bool>(false);
            preferences = interactorFactory.Preferences.ObserveChanges().Execute().ShareReplay(1);

            Activator = new ViewModelActivator();
            PomodoroStartNewSessionConfirmationDialog = new PomodoroStartNewSessionConfirmationDialogInteraction();

            // Observed on the main scheduler so that subscribers such as the view receive timer
            // updates on the UI thread.
            CurrentState = pomodoroTimerService.CurrentState.ObserveOn(schedulerProvider.MainScheduler);
            ProgressTime = pomodoroTimerService.ProgressTime.ObserveOn(schedulerProvider.MainScheduler);
            ProgressPercentage = pomodoroTimerService.ProgressPercentage.ObserveOn(schedulerProvider.MainScheduler);

            // StartFocus alone goes through a local method because it may ask for confirmation
            // first; the other commands forward straight to the timer service.
            StartFocus = ReactiveCommand.CreateFromTask(startFocus);
            StopFocus = ReactiveCommand.CreateFromTask(pomodoroTimerService.StopFocusOrStartBreak);
            StartBreak = ReactiveCommand.Create(pomodoroTimerService.StartBreak);
            SkipBreak = ReactiveCommand.CreateFromTask(pomodoroTimerService.StopBreakOrStartFocus);
            // StopSession's bool comes from the timer service and becomes the command's result.
            StopSession = ReactiveCommand.CreateFromTask(() => pomodoroTimerService.StopSession());
            OpenPreferences = ReactiveCommand.Create(openPreferences);

            // The tab is shown only while the pomodoro feature is turned on.
            preferences
                .Select(p => !p.PomodoroSettings.IsEnabled)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.MainScheduler)
                .Subscribe(isHidden => IsHidden = isHidden);

            // onActivated runs on every activation, and everything it adds to the disposables is
            // disposed when the view deactivates.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposables)
        {
            // Marks the tab visible while active; the disposable registered below resets it to
            // false on deactivation.
            pomodoroTimerService.IsVisible.Accept(true);

            // DistinctUntilChanged stops repeated updates of the same running entry from pushing
            // the same flag again.
            interactorFactory.TimeEntries
                .ObserveRunningTimeEntry(false)
                .Execute()
                .Select(te => te != null)
                .DistinctUntilChanged()
                .Subscribe(isTimeEntryRunning)
                .DisposeWith(disposables);

            // Values loaded from preferences also reach the handler below and are saved again;
            // only the initial value is skipped.
            preferences
                .Select(p => p.PomodoroSettings.SoundsEnabled)
                .Subscribe(soundsEnabled => SoundsEnabled = soundsEnabled)
                .DisposeWith(disposables);

            // Skip(1) drops the current value emitted on subscription so activating the tab does
            // not write the setting back unchanged.
            this.WhenAnyValue(vm => vm.SoundsEnabled)
                .Skip(1)
                .Subscribe(saveSoundsEnabledSetting)
                .DisposeWith(disposables);

            Disposable
                .Create(onDeactivated)
                .DisposeWith(disposables);

            // Tracked on every activation, so returning to the tab counts as a new screen visit.
            analyticsService.Track(new ScreenVisitedEvent(AppScreen.Pomodoro));
        }

        private void onDeactivated()
        {
            pomodoroTimerService.IsVisible.Accept(false);
        }

        private void saveSoundsEnabledSetting(bool soundsEnabled)
        {
            // Only the sound flag is set in the DTO, so this update touches just that one
            // preference.
            interactorFactory.Preferences
                .Update(new EditPreferencesDto { PomodoroGlobalSoundEnabled = soundsEnabled })
                .Execute();
        }

        private async Task startFocus()
        {
            // Starting focus while a time entry runs needs confirmation; a null or false answer
            // from the dialog cancels the start.
            if (isTimeEntryRunning.Value == true)
            {
                // Handle waits for the dialog's answer, and the start goes ahead only on an
                // explicit true.
                var response = await PomodoroStartNewSessionConfirmationDialog.Handle();

                if (response != true)
                    return;
            }

            pomodoroTimerService.StartFocus();
        }

        private PreferencesWindowViewModel openPreferences()
        {
            // Index of the pomodoro section passed to the preferences window.
            const int pomodoroSection = 4;
            var input = new PreferencesWindowViewModel.Input(true, pomodoroSection);

            // The loaded window's view model is returned, so it becomes the OpenPreferences
            // command's result.
            return rootViewModel.Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(input);
        }
    }
}
