/*
 * Drives the autotracking onboarding flow on top of the shared OnboardingFlow step machinery,
 * using the Autotracker flow type. A hint on the auto-track button is shown only while the current
 * step targets that button and the pomodoro onboarding flow has reached Completed. Opening the
 * auto-track dialog at that step marks it done and moves the flow to the next step.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.Onboarding
{
    public class AutotrackingOnboardingFlow : OnboardingFlow, IAutotrackingOnboardingFlow
    {
        public IObservable<bool> ShowAutoTrackButtonHint { get; }
        
        public AutotrackingOnboardingFlow(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            ITimeService timeService,
            ISchedulerProvider schedulerProvider,
            OnboardingService onboardingService)
        : base(
            interactorFactory,
            analyticsService,
            databaseQueryFactory,
            OnboardingFlowType.Autotracker,
            onboardingService,
            timeService,
            schedulerProvider)
        {
            // CombineLatest emits nothing until both CurrentStep and the pomodoro State have
            // produced a value, then re-evaluates whenever either one changes.
            ShowAutoTrackButtonHint = CurrentStep
                .CombineLatest(OnboardingService.PomodoroOnboarding.State, shouldShowHint);
        }

        public async Task ReportAutoTrackDialogOpen()
        {
            // A null current step or any other step returns without advancing, so opening the
            // dialog outside this step changes nothing.
            if (CurrentStep.Value?.Element != OnboardingElement.AutoTrackButton)
                return;

            await MarkStepAsCompletedAndAdvanceToNext(CurrentStep.Value);
        }

        private bool shouldShowHint(OnboardingStep step, OnboardingFlowState previousFlowState)
            => step is not null &&
               step.Element == OnboardingElement.AutoTrackButton &&
               previousFlowState == OnboardingFlowState.Completed;
    }
}
