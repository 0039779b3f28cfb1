/*
 * Tracks one user's progress through a single onboarding flow; Flow is fixed from the starting
 * step, while LastFinishedStep can be advanced.
 */
namespace Weldeza.Shared.Models.Onboarding
{
    public class UserOnboarding
    {
        public long UserServerId { get; }
        public OnboardingFlowType Flow { get; }

        public OnboardingStep LastFinishedStep { get; set; }

        public UserOnboarding(long userServerId, OnboardingStep step)
        {
            UserServerId = userServerId;
            Flow = step.Flow;
            LastFinishedStep = step;
        }
    }
}
