namespace Weldeza.Core.Services.Onboarding
{
    /// <summary>
    /// The onboarding flow of manual mode; it adds nothing to the common flow.
    /// </summary>
    public interface IManualModeOnboardingFlow : IOnboardingFlow
    {
    }
}
