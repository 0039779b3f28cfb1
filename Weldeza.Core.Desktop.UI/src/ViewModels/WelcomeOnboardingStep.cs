namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Steps of the welcome window, in the order they are shown.
    /// </summary>
    public enum WelcomeOnboardingStep
    {
        GettingToKnowTheApp,
        ThemeChoice
    }
}
