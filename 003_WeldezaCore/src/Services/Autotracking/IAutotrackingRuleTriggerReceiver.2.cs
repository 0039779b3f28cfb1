using System.Reactive;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Core.Services.Autotracking
{
    public interface IAutotrackingRuleTriggerReceiver
    {
        Relay<AutotrackingTimeEntryCreationRequest> RuleTriggered { get; }

        /// <summary>
        /// NoRuleMatched carries only Unit; RuleTriggered carries the creation request.
        /// </summary>
        Relay<Unit> NoRuleMatched { get; }
    }
}
