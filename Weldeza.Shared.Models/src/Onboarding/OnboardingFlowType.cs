/*
 * Names the onboarding flows; Basic is 0 and each later flow takes the next number.
 */
namespace Weldeza.Shared.Models.Onboarding
{
    public enum OnboardingFlowType
    {
        Basic,
        CalendarView,
        ManualMode,
        PomodoroView,
        ShortcutsFeaturesVisibility,
        TimeEntrySharing,
        Autotracker
    }
}
