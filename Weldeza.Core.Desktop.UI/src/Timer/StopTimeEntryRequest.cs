/*
 * Describes how a running time entry is stopped, optionally with a new description or start time.
 */
using System;
using Weldeza.Core.Analytics;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Timer
{
    public record StopTimeEntryRequest(
        TimeEntryStopOrigin StopOrigin,
        Option<string> Description = default,
        Option<DateTimeOffset> StartTime = default)
    {
        /// <summary>
        /// Counts as editing when either optional value differs from its default.
        /// </summary>
        public bool IsEditing => Description != default || StartTime != default;
    }
}
