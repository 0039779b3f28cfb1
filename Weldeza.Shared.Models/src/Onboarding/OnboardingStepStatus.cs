/*
 * The progress of an onboarding step, with values pinned explicitly from Pending at 0 to Done at
 * 2.
 */
namespace Weldeza.Shared.Models.Onboarding
{
    public enum OnboardingStepStatus
    {
        Pending = 0,
        Active = 1,
        Done = 2
    }
}
