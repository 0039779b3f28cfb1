/*
 * Specializes the shared-state caching interactor for observable results, so the first IObservable
 * produced is stored and reused.
 */
using Weldeza.Shared.Logging;
using System;
using Weldeza.Shared;

namespace Weldeza.Core.Interactors
{
    internal abstract class CachedObservableInteractor<T> : CachedStateInteractor<IObservable<T>>
    {
        public CachedObservableInteractor(ILog log, ISharedInteractorState<IObservable<T>> state) : base(log, state)
        {

        }
    }
}
