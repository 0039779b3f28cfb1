/*
 * Pairs a rule kind with a display description, compared by value as a record.
 */
using System;
using Weldeza.Shared;

namespace Weldeza.Shared.Models.Autotracking
{
    public record RuleTypeDropdownItem(AutotrackingRuleType Type, string Description);
}
