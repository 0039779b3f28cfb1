/*
 * Backs the autotrack button and its info dialog. Showing the dialog records which time entry it
 * came from, reports the open to onboarding, tracks an analytics event and hands this view model
 * to the root view model's dialog interaction. Opening the rule editor from there loads an editor
 * seeded with the clicked keyword and that entry. While the view is active, every Save output from
 * such an editor is stored as a new rule and autotracking is switched on in preferences. The
 * remaining commands skip the button hint or dismiss the onboarding flow.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.Onboarding;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public class AutoTrackButtonViewModel : ReactiveObject, ILoadableViewModel, IActivatableViewModel
    {
        /// <summary>
        /// Set by the info dialog command and read when the rule editor opens, so the dialog must
        /// be shown first for a new rule to start from a time entry; it stays null until then and
        /// keeps the last entry between dialogs.
        /// </summary>
        private TimeEntry sourceTimeEntry;

        private readonly RootViewModel rootViewModel;
        private readonly IInteractorFactory interactorFactory;
        private readonly IOnboardingService onboardingService;
        private readonly IAnalyticsService analyticsService;

        public ReactiveCommand<TimeEntry, Unit> ShowAutotrackingInfoDialog { get; }
        public ReactiveCommand<string, AutotrackingRuleEditorViewModel> OpenAutotrackingRuleEditor { get; }
        public ReactiveCommand<Unit, Unit> SkipAutoTrackButtonHint { get; }
        public ReactiveCommand<Unit, Unit> DismissAutoTrackButtonOnboarding { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public IObservable<bool> ShowAutoTrackButtonHint { get; }

        public AutoTrackButtonViewModel(
            RootViewModel rootViewModel,
            IInteractorFactory interactorFactory,
            IOnboardingService onboardingService,
            IAnalyticsService analyticsService,
            ISchedulerProvider schedulerProvider)
        {
            this.rootViewModel = rootViewModel;
            this.interactorFactory = interactorFactory;
            this.onboardingService = onboardingService;
            this.analyticsService = analyticsService;

            ShowAutotrackingInfoDialog = ReactiveCommand.CreateFromTask<TimeEntry>(showAutotrackingInfoDialog);
            OpenAutotrackingRuleEditor = ReactiveCommand.Create<string, AutotrackingRuleEditorViewModel>(openAutotrackingRuleEditor);
            SkipAutoTrackButtonHint = ReactiveCommand.CreateFromTask(skipAutotrackingHint);
            DismissAutoTrackButtonOnboarding = ReactiveCommand.CreateFromTask(dismissAutotrackingOnboarding);

            // Observed on the main scheduler, so subscribers receive hint changes there, where
            // bound UI can be updated.
            ShowAutoTrackButtonHint = onboardingService.AutotrackingOnboarding.ShowAutoTrackButtonHint
                .ObserveOn(schedulerProvider.MainScheduler);

            this.WhenActivated(onActivated);
        }

        /// <summary>
        /// Runs on each activation, and the subscription is disposed with it, so rules are saved
        /// only while the view is active. The Catch around each save swallows a failure for that
        /// rule alone, which keeps the pipeline alive for later editors.
        /// </summary>
        private void onActivated(CompositeDisposable disposable)
        {
            // Subscribe to rule editor outputs and save rules when user confirms
            OpenAutotrackingRuleEditor
                .SelectMany(vm => vm.Output)
                .Where(output => output.Action == AutotrackingRuleEditorAction.Save)
                .Select(output => output.Rule)
                .SelectMany(rule => Observable.FromAsync(() => saveAutotrackingRule(rule))
                    .Catch(Observable.Empty<Unit>()))
                .Subscribe()
                .DisposeWith(disposable);
        }

        private AutotrackingRuleEditorViewModel openAutotrackingRuleEditor(string keyword)
            => rootViewModel.Load<AutotrackingRuleEditorViewModel, AutotrackingRuleEditorViewModelInput>(new AutotrackingRuleEditorViewModelInput(null, keyword, sourceTimeEntry));

        /// <summary>
        /// Adds the rule first, then turns autotracking on and flags the rules as updated; if
        /// adding throws, the preference update is skipped.
        /// </summary>
        private async Task saveAutotrackingRule(AutotrackingRule rule)
        {
            await interactorFactory.Autotracking.AddAutotrackingRule(rule).Execute();
            await interactorFactory.Preferences.Update(new EditPreferencesDto
            {
                AutotrackingEnabled = true,
                AutotrackingRulesUpdated = true
            }).Execute();
        }

        private async Task showAutotrackingInfoDialog(TimeEntry timeEntry)
        {
            sourceTimeEntry = timeEntry;
            await onboardingService.AutotrackingOnboarding.ReportAutoTrackDialogOpen();

            analyticsService.Track(new AutoTrackerStartFlowEvent("windows"));

            await rootViewModel.AutoTrackInfoDialog.Handle(this);
        }

        private async Task dismissAutotrackingOnboarding()
        {
            await onboardingService.AutotrackingOnboarding.DismissFlow();
        }

        private async Task skipAutotrackingHint()
        {
            await onboardingService.AutotrackingOnboarding.SkipStep(OnboardingElement.AutoTrackButton);
        }
    }
}
