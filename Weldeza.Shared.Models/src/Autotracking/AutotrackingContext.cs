/*
 * A time entry context holding only an autotracking rule id, compared by value as a record.
 */
using Weldeza.Shared.Models.Interfaces;

namespace Weldeza.Shared.Models.Autotracking
{
    public record AutotrackingContext(long AutotrackingRuleId) : ITimeEntryContext;
}
