/*
 * Pairs a creation request with the callback that reports the user's yes or no answer.
 */
using System;

namespace Weldeza.Core.Services.Autotracking
{
    public record AutotrackingTimeEntryCreationConfirmationContext(
        AutotrackingTimeEntryCreationRequest CreationRequest,
        Action<bool> ReportResult);
}
