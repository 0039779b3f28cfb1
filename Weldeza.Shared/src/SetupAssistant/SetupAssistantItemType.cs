/*
 * Item types for the setup assistant, numbered by position, so inserting a member in the middle
 * renumbers every member after it.
 */
namespace Weldeza.Shared.Models.SetupAssistant;

public enum SetupAssistantItemType
{
    IdleDetection,
    Projects,
    Goals,
    Timeline,
    Reports,
    CalendarIntegration,
    Autotracker,
    BillableHours,
    Reminders,
    Tags,
    Shortcuts,
    Minitimer,
    MobileApp,
    ManualMode,
    PomodoroMode,
    Tasks,
    Favorites
}
