/*
 * Drives the Pomodoro view tab hint, which shows while that tab is the current step, basic
 * onboarding is done, no time entry editor is open and Pomodoro is enabled in preferences. Opening
 * the tab finishes the step. If Pomodoro is disabled when basic onboarding first completes, the
 * step is finished automatically.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;
using static Weldeza.Shared.Extensions.CommonFunctions;

namespace Weldeza.Core.Services.Onboarding
{
    public class PomodoroOnboardingFlow : OnboardingFlow, IPomodoroOnboardingFlow
    {
        /// <summary>
        /// Starts as true, so the hint is not held back before any dialog has been reported.
        /// </summary>
        private readonly BehaviorSubject<bool> timeEntryEditDialogClosed = new BehaviorSubject<bool>(true);

        public IObservable<bool> ShowPomodoroViewTabHint { get; }

        public PomodoroOnboardingFlow(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            IOnboardingService onboardingService)
            : base(
                interactorFactory,
                analyticsService,
                databaseQueryFactory,
                OnboardingFlowType.PomodoroView,
                onboardingService,
                timeService,
                schedulerProvider)
        {
            var preferencesChanges = interactorFactory
                .Preferences
                .ObserveChanges()
                .Execute();

            // CombineLatest emits only after every source has emitted once, so nothing is produced
            // until basic onboarding has published a state and preferences have loaded.
            ShowPomodoroViewTabHint = Observable.CombineLatest(
                CurrentStep,
                OnboardingService.BasicOnboarding.State,
                timeEntryEditDialogClosed,
                preferencesChanges,
                shouldShowPomodoroViewTabHint);

            // Runs once, on the first Completed from basic onboarding; if Pomodoro is disabled at
            // that moment, the tab step is finished so the flow moves past it.
            OnboardingService.BasicOnboarding.State
                .Where(state => state == OnboardingFlowState.Completed)
                .Take(1)
                .WithLatestFrom(preferencesChanges, (_, p) => p.PomodoroSettings.IsEnabled)
                .DoIf(IsFalse, async _ => await stepFinishedForElement(OnboardingElement.PomodoroViewTab))
                .Subscribe();
        }

        private static bool shouldShowPomodoroViewTabHint(
            OnboardingStep step,
            OnboardingFlowState basicFlowState,
            bool editorDialogIsClosed,
            Preferences preferences)
            => step != null
               && step.Element == OnboardingElement.PomodoroViewTab
               && basicFlowState == OnboardingFlowState.Completed
               && editorDialogIsClosed
               && preferences.PomodoroSettings.IsEnabled;

        public async Task ReportPomodoroViewTabOpened()
        {
            await stepFinishedForElement(OnboardingElement.PomodoroViewTab);
        }

        public void ReportTimeEntryEditDialogOpened()
            => timeEntryEditDialogClosed.OnNext(false);

        public void ReportTimeEntryEditDialogClosed()
            => timeEntryEditDialogClosed.OnNext(true);

        private async Task stepFinishedForElement(OnboardingElement element)
        {
            // Completes the step only when it is the one being shown; after the flow advances, a
            // repeated report sees a different element and does nothing.
            if (CurrentStep.Value?.Element == element)
            {
                await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
            }
        }
    }
}
