/*
 * Extends the partial IAutotrackingRuleTriggerReceiver with a NoRuleMatched relay carrying Unit.
 */
using System.Reactive;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Core.Services.Autotracking
{
    public partial interface IAutotrackingRuleTriggerReceiver
    {
        Relay<Unit> NoRuleMatched { get; }
    }
}
