namespace Weldeza.Shared.Models.Interfaces
{
    /// <summary>
    /// Marks what started a time entry (an autotracking rule, a pomodoro session, ...).
    /// </summary>
    public interface ITimeEntryContext
    {
    }
}
