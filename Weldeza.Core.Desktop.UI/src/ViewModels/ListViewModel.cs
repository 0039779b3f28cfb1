/*
 * Drives the time entry list tab. The list, its focused row and its delete, favorite and split
 * dialogs all come from one TimeEntryGroupingViewModel, which shares this view model's Activator,
 * so its activation-bound work starts and stops with this tab. Activation wires everything else:
 * the State property, computed from the initial sync flag, whether any non-summary rows exist and
 * the new-user flag; the setup assistant view model; routing of edit requests into the edit
 * dialog; and onboarding reports of that dialog opening and closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models.Onboarding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public class ListViewModel : ReactiveObject, ITabViewModel, ILoadableViewModel, IActivatableViewModel
    {
        /// <summary>
        /// Normal is explicitly 0 and therefore the enum's default value.
        /// </summary>
        public enum ListViewState
        {
            Normal = 0,
            IsNewUser,
            NoEntriesForOldUser,
            Loading,
        }

        /// <summary>
        /// Kept so the setup assistant view model can be loaded each time the assistant turns
        /// active.
        /// </summary>
        private readonly RootViewModel rootViewModel;

        /// <summary>
        /// Owns the list data and its dialog interactions; the forwarding properties below read
        /// from it on every access.
        /// </summary>
        private readonly TimeEntryGroupingViewModel timeEntryGroupingViewModel;

        /// <summary>
        /// Generated by ReactiveUI.Fody and fed by ToPropertyEx on activation; before the first
        /// activation it reads as the enum default, Normal, not Loading.
        /// </summary>
        [ObservableAsProperty]
        public ListViewState State { get; }

        /// <summary>
        /// Setting it raises a change notification, so the view can swap the assistant in or out;
        /// it stays null until the assistant service reports active.
        /// </summary>
        [Reactive]
        public SetupAssistantViewModel SetupAssistantViewModel { get; private set; }

        /// <summary>
        /// Null until the first activation assigns it.
        /// </summary>
        public IObservable<bool> ShowTimeEntryListHint { get; private set; }

        public string Header => Resources.List;

        public IObservable<IList<IGroupViewModel>> TimeEntries => timeEntryGroupingViewModel.TimeEntries;
        public BehaviorRelay<IGroupViewModel> FocusedItem => timeEntryGroupingViewModel.FocusedItem;
        public DeleteTimeEntryDialogInteraction DeleteTimeEntryDialog => timeEntryGroupingViewModel.DeleteTimeEntryDialog;
        public FavoriteAlreadyExistsDialogInteraction FavoriteAlreadyExistsDialog => timeEntryGroupingViewModel.FavoriteAlreadyExistsDialog;
        public FavoriteMissingDescriptionAndProjectDialogInteraction FavoriteMissingDescriptionAndProjectDialog => timeEntryGroupingViewModel.FavoriteMissingDescriptionAndProjectDialog;
        public SplitTimeEntryRestrictionDialogInteraction SplitTimeEntryRestrictionDialog => timeEntryGroupingViewModel.SplitTimeEntryRestrictionDialog;
        public ViewModelInteraction<SplitTimeEntryDialogViewModel, SplitTimeEntryDialogViewModelInput> OpenSplitDialog => timeEntryGroupingViewModel.OpenSplitDialog;

        /// <summary>
        /// Created here so edit requests from the grouping view model and from the view go through
        /// the same interaction.
        /// </summary>
        public ViewModelInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput> OpenEditTimeEntryDialog { get; }
        /// <summary>
        /// Wraps the interaction as a command; its IsExecuting flag and its results drive the
        /// onboarding reports wired on activation.
        /// </summary>
        public ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> OpenEditTimeEntryDialogCommand { get; }

        public FavoritesViewModel FavoritesViewModel { get; }

        /// <summary>
        /// True while the basic onboarding flow's state is Completed; it emits for every state
        /// value, with no de-duplication.
        /// </summary>
        public IObservable<bool> IsBasicOnboardingCompleted { get; private set; }

        public ReactiveCommand<Unit, Unit> SkipTimeEntryListHint { get; private set; }
        public ReactiveCommand<Unit, Unit> DismissBasicOnboarding { get; private set; }

        public bool IsHidden => false;

        /// <summary>
        /// Passed to the grouping view model, so its WhenActivated work follows this tab's
        /// activation.
        /// </summary>
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ListViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            ISetupAssistantService setupAssistantService,
            ISchedulerProvider schedulerProvider,
            ITimeService timeService,
            IAnalyticsService analyticsService,
            IOnboardingService onboardingService,
            IDesktopShortcutsService desktopShortcutsService,
            ITimeEntrySuggestionsService timeEntrySuggestionsService)
        {
            // Every dependency is checked before anything is stored, so a null argument fails
            // construction up front.
            Ensure.Argument.IsNotNull(rootViewModel, nameof(rootViewModel));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));
            Ensure.Argument.IsNotNull(setupAssistantService, nameof(setupAssistantService));
            Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));
            Ensure.Argument.IsNotNull(timeService, nameof(timeService));
            Ensure.Argument.IsNotNull(analyticsService, nameof(analyticsService));
            Ensure.Argument.IsNotNull(onboardingService, nameof(onboardingService));
            Ensure.Argument.IsNotNull(desktopShortcutsService, nameof(desktopShortcutsService));
            Ensure.Argument.IsNotNull(timeEntrySuggestionsService, nameof(timeEntrySuggestionsService));


            this.rootViewModel = rootViewModel;

            timeEntryGroupingViewModel = new TimeEntryGroupingViewModel(rootViewModel, interactorFactory, schedulerProvider, timeService, desktopShortcutsService, timeEntrySuggestionsService, Activator);

            OpenEditTimeEntryDialog = rootViewModel.CreateInteraction<EditTimeEntryDialogViewModel, EditTimeEntryDialogViewModelInput>();
            OpenEditTimeEntryDialogCommand = OpenEditTimeEntryDialog.AsCommand();

            // Loaded once here, not on activation, so the same favorites view model serves every
            // activation.
            FavoritesViewModel = rootViewModel.Load<FavoritesViewModel>();

            IsBasicOnboardingCompleted = onboardingService.BasicOnboarding.State.Select(state => state == OnboardingFlowState.Completed);

            this.WhenActivated(
                disposables =>
                {
                    // State starts as Loading and is pushed on the main scheduler, because view
                    // bindings read it.
                    observeListViewState(setupAssistantService, interactorFactory, timeEntryGroupingViewModel.TimeEntries)
                        .ToPropertyEx(this, vm => vm.State, scheduler: schedulerProvider.MainScheduler)
                        .DisposeWith(disposables);

                    // DistinctUntilChanged stops a repeated true from reloading and replacing the
                    // setup assistant view model.
                    setupAssistantService.IsSetupAssistantActive
                        .DistinctUntilChanged()
                        .Subscribe(updateSetupAssistantViewModel)
                        .DisposeWith(disposables);

                    // Each edit request from the list invokes the command. InvokeCommand only runs
                    // it when it can execute, and a running ReactiveCommand cannot, so a request
                    // that arrives while the edit dialog is still open is dropped.
                    timeEntryGroupingViewModel.EditTimeEntry
                        .InvokeCommand(OpenEditTimeEntryDialogCommand)
                        .DisposeWith(disposables);

                    // Tracked on every activation, so each return to the tab counts as a new
                    // visit.
                    analyticsService.Track(new ScreenVisitedEvent(AppScreen.TimeEntryList));

                    // These commands and the hint observable are recreated on every activation,
                    // and they are plain properties that do not raise change notifications. A view
                    // must therefore read them after activation.
                    SkipTimeEntryListHint = ReactiveCommand.CreateFromTask(() => onboardingService.BasicOnboarding.SkipStep(OnboardingElement.ListViewEntry));
                    DismissBasicOnboarding = ReactiveCommand.CreateFromTask(() => onboardingService.BasicOnboarding.DismissFlow());

                    // Delivered on the main scheduler because the view binds to it.
                    ShowTimeEntryListHint = onboardingService.BasicOnboarding.ShowListViewHint.ObserveOn(schedulerProvider.MainScheduler);

                    // IsExecuting turning true marks the dialog opening. The command's own value
                    // firing marks it closing, because the interaction completes only when the
                    // dialog is dismissed.
                    OpenEditTimeEntryDialogCommand.IsExecuting
                        .Where(CommonFunctions.IsTrue)
                        .Subscribe(_ => onboardingService.BasicOnboarding.ReportTimeEntryEditDialogOpened())
                        .DisposeWith(disposables);

                    // Basic onboarding above hears only that the dialog opened; the calendar and
                    // pomodoro flows hear both opening and closing.
                    OpenEditTimeEntryDialogCommand.IsExecuting
                        .Where(CommonFunctions.IsTrue)
                        .Subscribe(_ => onboardingService.CalendarOnboarding.ReportTimeEntryEditDialogOpened())
                        .DisposeWith(disposables);

                    // Calendar onboarding is told the dialog closed each time the command produces
                    // its result.
                    OpenEditTimeEntryDialogCommand
                        .Subscribe(_ => onboardingService.CalendarOnboarding.ReportTimeEntryEditDialogClosed())
                        .DisposeWith(disposables);

                    OpenEditTimeEntryDialogCommand.IsExecuting
                        .Where(CommonFunctions.IsTrue)
                        .Subscribe(_ => onboardingService.PomodoroOnboarding.ReportTimeEntryEditDialogOpened())
                        .DisposeWith(disposables);

                    // The same close report, for pomodoro onboarding.
                    OpenEditTimeEntryDialogCommand
                        .Subscribe(_ => onboardingService.PomodoroOnboarding.ReportTimeEntryEditDialogClosed())
                        .DisposeWith(disposables);
                }
            );
        }

        /// <summary>
        /// Setting the property to null when the assistant is inactive lets the view hide it.
        /// </summary>
        private void updateSetupAssistantViewModel(bool isActive)
            => SetupAssistantViewModel = isActive ? rootViewModel.Load<SetupAssistantViewModel>() : null;

        /// <summary>
        /// Static, so the state depends only on the three sources passed in and not on instance
        /// fields.
        /// </summary>
        private static IObservable<ListViewState> observeListViewState(
            ISetupAssistantService setupAssistantService,
            IInteractorFactory interactorFactory,
            IObservable<IList<IGroupViewModel>> timeEntries)
        {
            // The summary total row is always in the list, so only non-summary rows count as real
            // entries.
            var anyNonSummaryEntries = timeEntries
                .Select(d => d.Where(t => !(t is SummaryTotalViewModel)).Any())
                .DistinctUntilChanged();

            // Example: an existing user with no entries while the initial sync runs yields
            // Loading, matching the StartWith value, so DistinctUntilChanged below emits it only
            // once; when the sync ends, the state moves to NoEntriesForOldUser.
            var isInitialSync = interactorFactory.Sync.ObserveIfInitialSyncIsRunning().Execute();
            var isNewUser = setupAssistantService.IsNewUser;

            // CombineLatest emits nothing until all three sources have produced a value, so
            // StartWith supplies Loading until then.
            return Observable.CombineLatest(isInitialSync, anyNonSummaryEntries, isNewUser, getNextListViewState)
                            .StartWith(ListViewState.Loading)
                            .DistinctUntilChanged();
        }

        /// <summary>
        /// New users always get IsNewUser. Otherwise, any entry means Normal. With no entries, the
        /// result is Loading while the initial sync runs, because entries may still arrive, and
        /// NoEntriesForOldUser after the sync has finished.
        /// </summary>
        private static ListViewState getNextListViewState(bool isInitialSync, bool anyTimeEntries, bool isNewUser)

        {
            // The nested conditionals test isNewUser first, so it overrides both other inputs; the
            // two sync branches differ only in the result for no entries, for example (sync false,
            // entries true, new false) gives Normal.
            return isNewUser
                ? ListViewState.IsNewUser
                : isInitialSync
                    ? anyTimeEntries ? ListViewState.Normal : ListViewState.Loading
                    : anyTimeEntries ? ListViewState.Normal : ListViewState.NoEntriesForOldUser;
        }
    }
}
