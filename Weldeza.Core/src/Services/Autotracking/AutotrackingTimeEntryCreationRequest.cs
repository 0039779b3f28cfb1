using System;
using System.Collections.Generic;
using Weldeza.Shared;

namespace Weldeza.Core.Services.Autotracking
{
    /// <summary>
    /// Everything needed to start an entry from one rule; Title holds the rule's text form.
    /// Carries one rule's settings into an automatic time entry; a null Duration or ProjectId is
    /// passed through unchanged.
    /// </summary>
    public record AutotrackingTimeEntryCreationRequest(
        long RuleId,
        AutotrackingRuleType RuleType,
        string Description,
        long? ProjectId,
        long? TaskId,
        IEnumerable<long> TagIds,
        bool IsBillable,
        TimeSpan? Duration,
        bool SkipWhenTimerIsRunning,
        bool StartWithoutConfirmation,
        string Title);
}
