/*
 * Query factory for autotracking rules. It reads them, updates them from model objects and imports
 * them from DTOs. Both write methods also hand back a rule list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries;

public interface IAutotrackingDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<AutotrackingRule>>> GetAutotrackingRules();
    IQuery<Task<ImmutableList<AutotrackingRule>>> UpdateAutotrackingRules(IEnumerable<AutotrackingRule> rules);
    IQuery<Task<ImmutableList<AutotrackingRule>>> ImportAutotrackingRules(IEnumerable<AutotrackingRuleDto> rules);
}
