/*
 * Pairs the running time entry with the moment idleness is judged to have begun.
 */
using System;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Services
{
    public record IdleNotificationMessage(TimeEntry RunningEntry, DateTimeOffset IdleSince);
}
