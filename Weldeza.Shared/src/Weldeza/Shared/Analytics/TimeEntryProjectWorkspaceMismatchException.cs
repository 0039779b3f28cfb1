using System;

namespace Weldeza.Shared.Analytics
{
    /// <summary>
    /// Thrown when a time entry would be saved with a project from another workspace.
    /// </summary>
    public class TimeEntryProjectWorkspaceMismatchException : Exception
    {
        public TimeEntryProjectWorkspaceMismatchException()
            : base("The project of the time entry belongs to another workspace.")
        {
        }
    }
}
