/*
 * Records a time entry edit: origin, changed element, running/stopped mode, group flag, nullable
 * share count.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record UpdateTimeEntryEvent(
        TimeEntryChangeOrigin Origin,
        TimeEntryChangeElement Element,
        TimeEntryMode Mode,
        bool IsGroup,
        int? SharedWithCount) : IAnalyticsEvent
    { }
