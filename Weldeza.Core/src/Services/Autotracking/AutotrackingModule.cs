/*
 * Base class for the rule modules. It holds a module's rule list and its trigger receiver, and
 * owns one CompositeDisposable, so disposing the module releases every subscription a subclass
 * registered.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;

namespace Weldeza.Core.Services.Autotracking
{
    public abstract class AutotrackingModule<T> : IDisposable
    {
        public void Dispose() => Disposable.Dispose();
        
        protected ImmutableList<T> Rules { get; }
        protected IAutotrackingRuleTriggerReceiver AutotrackingService { get; }
        /// <summary>
        /// Subclasses add their subscriptions here with DisposedBy, so Dispose ends all of them
        /// together.
        /// </summary>
        protected CompositeDisposable Disposable { get; } = new CompositeDisposable();

        protected AutotrackingModule(
            ImmutableList<T> rules,
            IAutotrackingRuleTriggerReceiver autotrackingService)
        {
            Rules = rules;
            AutotrackingService = autotrackingService;
        }
    }
}
