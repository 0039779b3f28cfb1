/*
 * An analytics event recording which onboarding flow it concerns and the last step finished in
 * that flow.
 */
namespace Weldeza.Shared.Models.Analytics
{
    using Weldeza.Shared.Analytics;
    using Weldeza.Shared.Models.Onboarding;

    public sealed record UpdateUserOnboardingFailedEvent(
        OnboardingFlowType Flow,
        OnboardingStep LastFinishedStep) : IAnalyticsEvent;
}
