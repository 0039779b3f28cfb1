/*
 * Declares the partial, disposable autotracking service. It initializes asynchronously and signals
 * through IsInitialized, exposes and refreshes its rules as an immutable list, and emits contexts
 * asking to confirm a time entry creation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Weldeza.Core.Services.Autotracking;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Services
{
    public partial interface IAutotrackingService : IDisposable
    {
        Task Initialize();
        IObservable<Unit> IsInitialized { get; }
        ImmutableList<AutotrackingRule> Rules { get; }
        Task RefreshAutotrackingRules();
        
        IObservable<AutotrackingTimeEntryCreationConfirmationContext> AskForConfirmation { get; }
    }
}
