using System;

namespace Weldeza.Core.Services
{
    /// <summary>
    /// A notification the platform shows at a given time, such as a reminder to track time.
    /// </summary>
    public sealed record Notification(string Title, string Message, DateTimeOffset ScheduledTime);
}
