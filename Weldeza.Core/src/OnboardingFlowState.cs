/*
 * Onboarding progress; NotStarted is 0, the default value.
 */
namespace Weldeza.Core;

public enum OnboardingFlowState
{
    NotStarted,
    Active,
    Completed,
}
