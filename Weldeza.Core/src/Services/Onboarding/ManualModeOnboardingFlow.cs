/*
 * Sets up the manual-mode onboarding flow by passing its dependencies and
 * OnboardingFlowType.ManualMode to the base OnboardingFlow, with no hints or report methods of its
 * own.
 */
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.Onboarding
{
    public class ManualModeOnboardingFlow : OnboardingFlow, IManualModeOnboardingFlow
    {
        public ManualModeOnboardingFlow(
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
                OnboardingFlowType.ManualMode,
                onboardingService,
                timeService,
                schedulerProvider)
        {
        }
    }
}
