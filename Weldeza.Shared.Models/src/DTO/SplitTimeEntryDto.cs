/*
 * Carries one time entry, how long its first part lasts, and the split's origin.
 */
using System;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO
{
    public record SplitTimeEntryDto(
        TimeEntry TimeEntry,
        TimeSpan FirstPartDuration,
        SplitTimeEntryOrigin Origin);
}
