/*
 * Maps arbitrary keys to lazily created InteractorState slots, so every request with the same key
 * receives the same shared instance.
 */
using System.Collections.Generic;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    internal class InteractorStateManager
    {
        private readonly Dictionary<object, ISharedInteractorState> states
            = new Dictionary<object, ISharedInteractorState>();

        public ISharedInteractorState<T> UseState<T>(object key)
        {
            bool tryGetState = states.TryGetValue(key, out var state);

            if (!tryGetState)
            {
                state = new InteractorState<T>();
                states[key] = state;
            }

            // If the key was first used with a different T, the as cast yields null instead of
            // throwing.
            return state as ISharedInteractorState<T>;
        }
    }
}
