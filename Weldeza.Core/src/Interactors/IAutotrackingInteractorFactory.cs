/*
 * Async interactors that take either a whole sequence of autotracking rules or one added rule.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Interactors;

public interface IAutotrackingInteractorFactory
{
    IInteractor<Task> UpdateAutotrackingRules(IEnumerable<AutotrackingRule> rules);
    IInteractor<Task> AddAutotrackingRule(AutotrackingRule rule);
}
