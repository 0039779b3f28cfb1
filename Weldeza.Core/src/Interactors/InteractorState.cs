/*
 * Holds one value that counts as set once it is assigned. Reading Value before then throws, while
 * TryGet and InitializeIfUnset let callers probe or fill the slot without that exception.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    internal sealed class InteractorState<T> : ISharedInteractorState<T>
    {
        /// <summary>
        /// Tracked apart from state so that an assigned default value, such as null or 0, still
        /// counts as set.
        /// </summary>
        private bool hasState;
        private T state;

        public T Value
        {
            get
            {
                if (!hasState)
                    throw new InvalidOperationException($"Can't access state that has not been set.");

                return state;
            }
            set
            {
                state = value;
                hasState = true;
            }
        }

        /// <summary>
        /// Only the first call stores its value: InitializeIfUnset(5) returns true, a later
        /// InitializeIfUnset(7) returns false, and Value stays 5.
        /// </summary>
        public bool InitializeIfUnset(T value)
        {
            if (hasState)
                return false;

            Value = value;
            return true;
        }

        public bool TryGet(out T state)
        {
            if (hasState)
            {
                state = this.state;
                return true;
            }
            else
            {
                state = default;
                return false;
            }
        }
    }
}
