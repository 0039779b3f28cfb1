/*
 * The side the rule modules see: they publish the time-entry requests their rules produce through
 * RuleTriggered, and AutotrackingService handles them.
 */
using System.Collections.Immutable;
using System.Reactive;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.Autotracking
{
    public partial interface IAutotrackingRuleTriggerReceiver
    {
        /// <summary>
        /// AutotrackingService reads this relay with the latest running entry when handling each
        /// request.
        /// </summary>
        Relay<AutotrackingTimeEntryCreationRequest> RuleTriggered { get; }
    }
}
