using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.Shared.Extensions.Models;

namespace Weldeza.Core.Services.Autotracking
{
    /// <summary>
    /// Owns the autotracking rules and asks the UI to confirm starts; Initialize must finish before
    /// triggers are processed.
    /// </summary>
    public interface IAutotrackingService : IDisposable
    {
        ImmutableList<AutotrackingRule> Rules { get; }
        IObservable<AutotrackingTimeEntryCreationConfirmationContext> AskForConfirmation { get; }
        IObservable<Unit> IsInitialized { get; }
        Task Initialize();
        Task RefreshAutotrackingRules();
        /// <summary>
        /// Replaces the rule list in memory and rebuilds the modules; it does not save to storage.
        /// </summary>
        void UpdateRules(IEnumerable<AutotrackingRule> updatedRules);
    }
}
