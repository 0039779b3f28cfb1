/*
 * Time entry context subtype that links a time entry to an autotracking rule, through the rule's
 * key and its navigation property.
 */
using Weldeza.Storage.EntityFramework.Entities.Autotracking;

namespace Weldeza.Storage.EntityFramework.Entities.TimeEntryContext
{
    internal class AutotrackingContext : TimeEntryContext
    {
        public long AutotrackingRuleId { get; set; }
        public AutotrackingRule AutotrackingRule { get; set; }
    }
}
