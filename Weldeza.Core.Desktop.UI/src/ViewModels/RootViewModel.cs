/*
 * Acts as the application's root view model and as the single factory for its child view models.
 * Every child is built by createViewModel, which matches the requested type exactly against a
 * fixed list and passes this root plus the services that type needs from the dependency container.
 * Load wraps that call with a cast to the requested type. The constructor first builds the
 * cogwheel menu, tray tooltip, news feed, taskbar and preferences view models in their logged-out
 * form. It then subscribes to a merged login/logout stream and rebuilds the login-dependent
 * children on each change. It also starts update checks and exposes the router, the shared timer
 * relays and the dialog interactions to child view models and views.
 */
using System;
using System.Reactive;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Weldeza.Core.Login;
using System.Reactive.Disposables;
using Weldeza.Core.Sync;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.Services;
using Weldeza.Core.Desktop.UI.Services.AppUpdate;
using Weldeza.Core.Desktop.UI.Services.Autotracking;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Autotracking;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Core.Services;
using Weldeza.Networking;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    using ReactiveProperty = ReactiveUI.Fody.Helpers.ReactiveAttribute;
    using EditableTimeEntryInput = EditableTimeEntryViewModel.Input;

    /// <summary>
    /// Implements IRootViewModel, and most child view models receive this instance as their first
    /// constructor argument, which gives them access to Load, Router, the relays and the dialog
    /// interactions.
    /// </summary>
    public class RootViewModel : ReactiveObject, IRootViewModel
    {
        /// <summary>
        /// Kept after construction because every later Load call, including the rebuilds triggered
        /// by login changes, reads its services from this container.
        /// </summary>
        private readonly IDependencyContainer dependencyContainer;

        /// <summary>
        /// The Fody [Reactive] weaving makes each setter raise a property-changed notification, so
        /// views bound to these properties pick up the replacement instances created on login and
        /// logout. This menu starts in its logged-out form and is disposed and rebuilt with the new
        /// login flag on every IsLoggedIn value.
        /// </summary>
        [ReactiveProperty]
        public CogwheelMenuViewModel CogwheelMenuViewModel { get; private set; }

        /// <summary>
        /// Built with the login flag as its bool input, like the cogwheel menu, and the previous
        /// instance is disposed before each rebuild.
        /// </summary>
        [ReactiveProperty]
        public TaskbarViewModel TaskbarViewModel { get; private set; }

        /// <summary>
        /// Its Input wraps the login flag, and the constructor passes Input(false) so the window
        /// has a model before any login state arrives.
        /// </summary>
        [ReactiveProperty]
        public PreferencesWindowViewModel PreferencesWindowViewModel { get; private set; }

        /// <summary>
        /// Takes no input but is still recreated on every login change, and the old instance is
        /// deactivated through its activator rather than disposed.
        /// </summary>
        [ReactiveProperty]
        public TrayToolTipViewModel TrayToolTipViewModel { get; private set; }
        
        /// <summary>
        /// Loaded once in the constructor and not replaced by the login handling in this class.
        /// </summary>
        [ReactiveProperty]
        public NewsFeedViewModel NewsFeedViewModel { get; private set; }

        /// <summary>
        /// Stays null until the first logged-in value and is set back to null on logout, so
        /// anything bound to it must tolerate a null view model.
        /// </summary>
        [ReactiveProperty]
        public AutoTrackButtonViewModel AutoTrackButtonViewModel { get; private set; }

        /// <summary>
        /// The settings storage object taken from LocalSettings, exposed directly for the main
        /// window's state.
        /// </summary>
        public ISettingsStorage<WindowStateSettings> MainWindowState { get; }

        /// <summary>
        /// Read once from PlatformInfo in the constructor and not updated afterwards.
        /// </summary>
        public ReleaseChannel ReleaseChannel { get; }

        /// <summary>
        /// Emits true only when an update status reports a completed download, and every other
        /// download status maps to false.
        /// </summary>
        public IObservable<bool> IsUpdateAvailable { get; }

        /// <summary>
        /// ReactiveUI routing state created with the root and reachable by every child view model
        /// that receives this root.
        /// </summary>
        public RoutingState Router { get; } = new RoutingState();

        /// <summary>
        /// Emits true on each login event and false on each logout event, and is built and consumed
        /// in the constructor.
        /// </summary>
        public IObservable<bool> IsLoggedIn { get; }

        /// <summary>
        /// One relay instance passed to every TimerViewModel this root creates, so all timer models
        /// share it instead of each holding its own.
        /// </summary>
        public Relay<TimerViewModel.ButtonsPosition> TimerViewButtonsPosition { get; } = new Relay<TimerViewModel.ButtonsPosition>();

        /// <summary>
        /// Likewise passed to every TimerViewModel, so all timers share one last-interaction visual
        /// mode.
        /// </summary>
        public Relay<TimerViewModel.VisualMode> LastInteractionVisualMode { get; } = new Relay<TimerViewModel.VisualMode>();

        /// <summary>
        /// These interactions are created once and kept for the root's whole lifetime, unlike the
        /// child view models that login changes replace.
        /// </summary>
        public PomodoroStopConfirmationDialogInteraction PomodoroStopConfirmationDialog { get; } =
            new PomodoroStopConfirmationDialogInteraction();

        public PomodoroStartNewTimeEntryConfirmationDialogInteraction PomodoroStartConfirmationDialog { get; } =
            new PomodoroStartNewTimeEntryConfirmationDialogInteraction();

        public PomodoroAutotrackingAndIdleDisclaimerDialogInteraction PomodoroAutotrackingAndIdleDisclaimerDialog { get; } =
            new PomodoroAutotrackingAndIdleDisclaimerDialogInteraction();

        public AutoTrackInfoDialogInteraction AutoTrackInfoDialog { get; } =
            new AutoTrackInfoDialogInteraction();

        /// <summary>
        /// The container is stored first because the Load calls that follow, and createViewModel
        /// behind them, read every service from it.
        /// </summary>
        public RootViewModel(IDependencyContainer dependencyContainer)
        {
            this.dependencyContainer = dependencyContainer;

            // These children are built in their logged-out form before IsLoggedIn is subscribed,
            // so the properties hold a model from the start, and the first login value then
            // replaces them.
            CogwheelMenuViewModel = Load<CogwheelMenuViewModel, bool>(false);
            TrayToolTipViewModel = Load<TrayToolTipViewModel>();
            NewsFeedViewModel = Load<NewsFeedViewModel>();
            TaskbarViewModel = Load<TaskbarViewModel, bool>(false);
            PreferencesWindowViewModel = Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(new PreferencesWindowViewModel.Input(false));
            MainWindowState = dependencyContainer.LocalSettings.MainWindowState;

            // Login events are mapped to true and logout events to false, merged into one stream
            // and observed on SchedulerProvider.MainScheduler. The rebuilds below therefore run on
            // that scheduler, and so do the property-changed notifications they raise. ShareReplay
            // is applied before the stream is stored in the public property.
            IsLoggedIn = dependencyContainer.UserAccessManager.UserLoggedIn
                .SelectValue(true)
                .Merge(dependencyContainer.UserAccessManager.UserLoggedOut.SelectValue(false))
                .ObserveOn(dependencyContainer.SchedulerProvider.MainScheduler)
                .ShareReplay();
            
            // Every emitted value runs all five rebuilds, even one equal to the previous value.
            // For example, a login followed by a logout yields true and then false, which ends
            // with logged-out children and a null auto-track button.
            IsLoggedIn.Subscribe(isLoggedIn =>
            {
                recreateCogwheelMenuViewModel(isLoggedIn);
                // The tooltip takes no login input but is rebuilt together with the others on each
                // change.
                recreateTrayToolTipViewModel();
                reinitializeTaskbarViewModel(isLoggedIn);
                reinitializePreferencesWindowViewModel(isLoggedIn);
                reinitializeAutoTrackButtonViewModel(isLoggedIn);
            });

            // Subscribed with no handlers, so the emitted values are discarded and only the work
            // the subscription starts matters, and the subscription object is not stored.
            dependencyContainer.UpdateService.StartPeriodicUpdateChecks().Subscribe();
            // Not subscribed here, so each subscriber runs its own mapping of UpdateStatus. A
            // status whose DownloadStatus is Completed yields true, and any other status yields
            // false.
            IsUpdateAvailable = dependencyContainer.UpdateService.UpdateStatus
                .Select(status => status.DownloadStatus == DownloadStatus.Completed);
            ReleaseChannel = dependencyContainer.PlatformInfo.ReleaseChannel;
        }

        /// <summary>
        /// Disposes the current menu before building a new one with the login flag. The
        /// null-conditional call also covers a property that was never set.
        /// </summary>
        private void recreateCogwheelMenuViewModel(bool isLoggedIn)
        {
            CogwheelMenuViewModel?.Dispose();
            CogwheelMenuViewModel = Load<CogwheelMenuViewModel, bool>(isLoggedIn);
        }

        /// <summary>
        /// Uses the same dispose-then-rebuild pattern as the cogwheel menu, and the login flag
        /// becomes the taskbar's bool input, which createViewModel unboxes.
        /// </summary>
        private void reinitializeTaskbarViewModel(bool isLoggedIn)
        {
            TaskbarViewModel?.Dispose();
            TaskbarViewModel = Load<TaskbarViewModel, bool>(isLoggedIn);
        }

        /// <summary>
        /// Disposes the current preferences model and rebuilds it with the login flag wrapped in
        /// PreferencesWindowViewModel.Input.
        /// </summary>
        private void reinitializePreferencesWindowViewModel(bool isLoggedIn)
        {
            PreferencesWindowViewModel?.Dispose();
            PreferencesWindowViewModel = Load<PreferencesWindowViewModel, PreferencesWindowViewModel.Input>(
                new PreferencesWindowViewModel.Input(isLoggedIn));
        }

        /// <summary>
        /// In ReactiveUI, Deactivate(true) forces deactivation regardless of outstanding activation
        /// counts. This ends the old tooltip's activation-scoped work before a fresh instance
        /// replaces it.
        /// </summary>
        private void recreateTrayToolTipViewModel()
        {
            TrayToolTipViewModel?.Activator.Deactivate(true);
            TrayToolTipViewModel = Load<TrayToolTipViewModel>();
        }

        /// <summary>
        /// Creates a button model only when logged in, and on logout the property is simply set to
        /// null.
        /// </summary>
        private void reinitializeAutoTrackButtonViewModel(bool isLoggedIn)
        {
            AutoTrackButtonViewModel = isLoggedIn
                ? Load<AutoTrackButtonViewModel>()
                : null;
        }

        /// <summary>
        /// Only quits triggered by the keyboard shortcut are reported to analytics. Other quits
        /// record nothing here, and this method does not perform any shutdown itself.
        /// </summary>
        public void OnQuit(bool originatesFromKeyboardShortcut)
        {

            if (originatesFromKeyboardShortcut)
                dependencyContainer.AnalyticsService.Track(new KeyboardShortcutEvent(KeyboardShortcut.Quit));
        }

        /// <summary>
        /// Casts the factory result to the requested type. Because createViewModel matches
        /// typeof(TViewModel) exactly and each branch returns an instance of the type it matched,
        /// the cast succeeds whenever a branch is found.
        /// </summary>
        public TViewModel Load<TViewModel, TInput>(TInput input)
            where TViewModel : ILoadableViewModel<TInput>
            => (TViewModel) createViewModel<TViewModel, TInput>(input);

        /// <summary>
        /// Overload for view models without input, which passes Unit.Default. For example,
        /// Load&lt;TrayToolTipViewModel&gt;() reaches a branch whose constructor takes no input, so
        /// the Unit value goes unused.
        /// </summary>
        public TViewModel Load<TViewModel>()
            where TViewModel : ILoadableViewModel<Unit>
            => (TViewModel) createViewModel<TViewModel, Unit>(Unit.Default);

        /// <summary>
        /// Dispatches on the exact Type of TViewModel through a chain of equality checks, where the
        /// first match builds the instance and no match throws. A subclass of a listed type is not
        /// matched. Reference-type inputs are converted with "as", so an input of the wrong type
        /// reaches the constructor as null instead of throwing, while bool inputs are unboxed
        /// through object.
        /// </summary>
        private ILoadableViewModelBase createViewModel<TViewModel, TInput>(TInput input)
            where TViewModel : ILoadableViewModel<TInput>
        {
            var type = typeof(TViewModel);

            // The login and token-reset models both receive the onboarding navigation, the
            // unauthenticated API's Accounts client and the installation id, and neither uses its
            // input.
            if (type == typeof(LoginViewModel))
                return new LoginViewModel(
                    this,
                    dependencyContainer.OnboardingNavigation,
                    dependencyContainer.UserAccessManager,
                    dependencyContainer.UnauthenticatedWeldezaApiProvider.Accounts,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InstallationId);

            // The main view model takes the widest set of services, and its input is not
            // forwarded.
            if (type == typeof(MainViewModel))
                return new MainViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.HotKeyService,
                    dependencyContainer.SetupAssistantService,
                    dependencyContainer.TimelineRecordingService,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.SyncManager,
                    dependencyContainer.AutotrackingService,
                    dependencyContainer.TimeService,
                    dependencyContainer.ErrorHandlingService,
                    dependencyContainer.UpdateService,
                    dependencyContainer.PomodoroTimerService,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.FocusPresenceService,
                    dependencyContainer.PathProvider,
                    dependencyContainer.LaunchOnStartupService);

            // Within this class, the constructor and reinitializePreferencesWindowViewModel always
            // pass a real Input. Any other input type would become null through the "as"
            // conversion.
            if (type == typeof(PreferencesWindowViewModel))
                return new PreferencesWindowViewModel(
                    this,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.AutotrackingService,
                    dependencyContainer.DesktopShortcutsService,
                    dependencyContainer.UpdateService,
                    dependencyContainer.PathProvider,
                    dependencyContainer.PomodoroTimerService,
                    dependencyContainer.PlatformInfo,
                    dependencyContainer.SyncManager,
                    input as PreferencesWindowViewModel.Input);

            if (type == typeof(AutotrackingRuleEditorViewModel))
                return new AutotrackingRuleEditorViewModel(
                    this,
                    dependencyContainer.AutotrackingRuleViewModelFactory,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    input as AutotrackingRuleEditorViewModelInput);

            if (type == typeof(NoWorkspaceViewModel))
                return new NoWorkspaceViewModel(
                    this,
                    dependencyContainer.SyncManager,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.FocusWorkspaceService,
                    dependencyContainer.FocusAppService
                );

            if (type == typeof(ListViewModel))
                return new ListViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SetupAssistantService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.TimeService,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.DesktopShortcutsService,
                    dependencyContainer.TimeEntrySuggestionsService);

            // Boxing to object and unboxing to bool converts the generic input. This succeeds only
            // when TInput is bool, as in Load<CogwheelMenuViewModel, bool>(true), and any other
            // TInput throws InvalidCastException.
            if (type == typeof(CogwheelMenuViewModel))
                return new CogwheelMenuViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.TimeService,
                    dependencyContainer.PomodoroTimerService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.SyncManager,
                    (bool)(object)input);

            // Unlike the other branches, this one passes two root-owned relays instead of
            // services, and they sit at different positions in the argument list, which must match
            // the constructor's order.
            if (type == typeof(TimerViewModel))
                return new TimerViewModel(
                    this,
                    TimerViewButtonsPosition,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.TimeService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.ShutdownDetectionService,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.PomodoroTimerService,
                    LastInteractionVisualMode,
                    input as TimerViewModel.Input);

            // The drop-down view models below receive no root reference, only services and, for
            // most of them, their input.
            if (type == typeof(DescriptionDropDownViewModel))
                return new DescriptionDropDownViewModel(
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory
                );

            if (type == typeof(ProjectDropDownViewModel))
                return new ProjectDropDownViewModel(
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    input as ProjectDropDownViewModel.Input
                );

            if (type == typeof(MultiProjectDropDownViewModel))
                return new MultiProjectDropDownViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    input as MultiProjectDropDownViewModelInput
                );

            if (type == typeof(TagsDropDownViewModel))
                return new TagsDropDownViewModel(
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    input as TagsDropDownViewModel.Input
                );

            if (type == typeof(TimeEntrySharingDropDownViewModel))
                return new TimeEntrySharingDropDownViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.OnboardingService,
                    input as TimeEntrySharingDropDownViewModel.Input
                );

            // Here the root is passed in the middle of the argument list rather than first.
            if (type == typeof(CalendarViewModel))
                return new CalendarViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.TimeService,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.DesktopShortcutsService,
                    dependencyContainer.PomodoroTimerService,
                    this,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SetupAssistantService,
                    dependencyContainer.TimeEntrySuggestionsService
                );

            // The edit dialog receives the root, analytics and its input, while the split dialog
            // below receives no root at all.
            if (type == typeof(EditTimeEntryDialogViewModel))
                return new EditTimeEntryDialogViewModel(
                    this,
                    dependencyContainer.AnalyticsService,
                    input as EditTimeEntryDialogViewModelInput);

            if (type == typeof(SplitTimeEntryDialogViewModel))
                return new SplitTimeEntryDialogViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.TimeService,
                    dependencyContainer.AnalyticsService,
                    input as SplitTimeEntryDialogViewModelInput);

            if (type == typeof(TokenResetViewModel))
                return new TokenResetViewModel(
                    this,
                    dependencyContainer.OnboardingNavigation,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.UserAccessManager,
                    dependencyContainer.UnauthenticatedWeldezaApiProvider.Accounts,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InstallationId);

            // EditableTimeEntryInput is the alias for EditableTimeEntryViewModel.Input declared at
            // the top of the namespace.
            if (type == typeof(EditableTimeEntryViewModel))
                return new EditableTimeEntryViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.TimeService,
                    dependencyContainer.SyncManager,
                    input as EditableTimeEntryInput
                );

            if (type == typeof(NonRunningTimerViewModel))
                return new NonRunningTimerViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.TimeService,
                    dependencyContainer.PomodoroTimerService,
                    dependencyContainer.OnboardingService,
                    input as NonRunningTimerViewModel.Input
                );

            if (type == typeof(FeedbackWindowViewModel))
                return new FeedbackWindowViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.UserAccessManager,
                    dependencyContainer.PlatformInfo,
                    dependencyContainer.FileSystem
                );

            // Built with no input and no root, and recreated by recreateTrayToolTipViewModel on
            // each login change.
            if (type == typeof(TrayToolTipViewModel))
                return new TrayToolTipViewModel(
                    dependencyContainer.TimeService,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider);
            
            if (type == typeof(ActivityTimelineViewModel))
            {
                return new ActivityTimelineViewModel(
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.TimelineGroupingService,
                    dependencyContainer.TimelineRecordingService,
                    dependencyContainer.TimeService,
                    input as ActivityTimelineViewModel.Input
                );
            }

            // The idle notification message is the first constructor argument here, ahead of the
            // root.
            if (type == typeof(IdleNotificationViewModel))
            {
                return new IdleNotificationViewModel(
                    input as IdleNotificationMessage,
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.TimeService,
                    dependencyContainer.AnalyticsService
                );
            }

            // Receives the mini timer window's settings storage from LocalSettings together with
            // the root, and its input is not used.
            if (type == typeof(MiniTimerViewModel))
            {
                return new MiniTimerViewModel(
                    this,
                    dependencyContainer.LocalSettings.MiniTimerWindowState
                );
            }

            if (type == typeof(ProjectComboBoxViewModel))
            {
                return new ProjectComboBoxViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    input as ProjectComboBoxViewModel.Input
                );
            }

            if (type == typeof(TagComboBoxViewModel))
            {
                return new TagComboBoxViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    input as TagComboBoxViewModel.Input
                );
            }

            if (type == typeof(AutotrackingPreferencesViewModel))
            {
                return new AutotrackingPreferencesViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AutotrackingService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.AutotrackingRuleViewModelFactory
                );
            }

            if (type == typeof(NewsFeedViewModel))
                return new NewsFeedViewModel(dependencyContainer.NewsService, dependencyContainer.SchedulerProvider);

            if (type == typeof(FavoritesViewModel))
                return new FavoritesViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SetupAssistantService,
                    dependencyContainer.TimeService,
                    dependencyContainer.SchedulerProvider
                );

            // Unboxed to bool the same way as the cogwheel menu. The constructor passes false, and
            // reinitializeTaskbarViewModel passes the current login flag.
            if (type == typeof(TaskbarViewModel))
            {
                return new TaskbarViewModel(
                    this,
                    dependencyContainer.TimeService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.PomodoroTimerService,
                    (bool)(object)input
                );
            }

            if (type == typeof(ExportImportWindowViewModel))
                return new ExportImportWindowViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider
                );

            if (type == typeof(SummaryTotalViewModel))
                return new SummaryTotalViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.TimeService,
                    dependencyContainer.SchedulerProvider);

            if (type == typeof(PomodoroViewModel))
                return new PomodoroViewModel(
                    this,
                    dependencyContainer.PomodoroTimerService,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService
                );

            if (type == typeof(CallToActionViewModel))
                return new CallToActionViewModel(
                    this,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.AnalyticsService
                );

            if (type == typeof(DurationComboBoxViewModel))
                return new DurationComboBoxViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider
                );

            if (type == typeof(AlertBannerViewModel))
                return new AlertBannerViewModel(
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider);

            if (type == typeof(GoalsViewModel))
                return new GoalsViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SetupAssistantService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService
                );

            if (type == typeof(EditGoalViewModel))
                return new EditGoalViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.AnalyticsService,
                    input as EditGoalViewModelInput
                );

            // Within this class, this branch is reached only from
            // reinitializeAutoTrackButtonViewModel and only while logged in.
            if (type == typeof(AutoTrackButtonViewModel))
                return new AutoTrackButtonViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.OnboardingService,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SchedulerProvider
                );

            if (type == typeof(WelcomeWindowViewModel))
                return new WelcomeWindowViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.SyncManager,
                    dependencyContainer.AppDataSource,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SchedulerProvider
                );
            
            if (type == typeof(SetupAssistantViewModel))
                return new SetupAssistantViewModel(
                    this,
                    dependencyContainer.InteractorFactory,
                    dependencyContainer.AnalyticsService,
                    dependencyContainer.SchedulerProvider,
                    dependencyContainer.LocalSettings,
                    dependencyContainer.TimeService,
                    dependencyContainer.SetupAssistantService
                );

            // Reached when TViewModel matches no branch above. A new child view model type
            // therefore needs its own branch, or Load throws this exception naming the type.
            throw new ArgumentException($"{type.Name} type is not supported by this Loader");
        }
    }
}
