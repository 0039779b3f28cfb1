using System;
using System.Linq;

namespace Weldeza.Core.Services.Autotracking
{
    public sealed partial class AtSpecificTimeRuleModule
    {
        /// <summary>
        /// Every rule whose time has come on this tick is reported, in list order.
        /// </summary>
        private void onTick(DateTimeOffset now)
        {
            foreach (var rule in Rules.Where(rule => isRuleConditionSatisfied(now, rule)))
                AutotrackingService.RuleTriggered.Accept(creationRequest(rule));
        }
    }
}
