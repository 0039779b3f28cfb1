/*
 * Gathers seven onboarding flows behind one service: basic, manual mode, calendar, Pomodoro,
 * shortcuts visibility, time entry sharing and autotracking.
 */
namespace Weldeza.Core.Services.Onboarding
{
    public interface IOnboardingService
    {
        IBasicOnboardingFlow BasicOnboarding { get; }
        IManualModeOnboardingFlow ManualModeOnboarding { get; }
        ICalendarOnboardingFlow CalendarOnboarding { get; }
        IPomodoroOnboardingFlow PomodoroOnboarding { get; }
        IShortcutsFeaturesVisibilityFlow ShortcutsFeaturesVisibility { get; }
        ITimeEntrySharingFlow TimeEntrySharingOnboarding { get; }
        IAutotrackingOnboardingFlow AutotrackingOnboarding { get; }
    }
}
