/*
 * Identifies UI elements that onboarding can point at; TimerDescriptionField is pinned to 0 and
 * the rest count up from it, so ListViewEntry is 6 and SharePlusButton is 14.
 */
namespace Weldeza.Shared.Models.Onboarding
{
    public enum OnboardingElement
    {
        TimerDescriptionField = 0,
        TimerStartButton,
        TimerProjectButton,
        TimerTagButton,
        TimerBillableButton,
        TimerStopButton,
        ListViewEntry,
        ManualModeSwitch,
        CalendarViewTab,
        PomodoroViewTab,
        CalendarSettingsForExternalCalendar,
        CalendarSettingsForTimelineActivity,
        Shortcuts,
        AutoTrackButton,
        SharePlusButton
    }
}
