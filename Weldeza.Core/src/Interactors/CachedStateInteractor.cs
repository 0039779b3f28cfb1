using Weldeza.Shared.Logging;
using Weldeza.Shared;

namespace Weldeza.Core.Interactors
{
    /// <summary>
    /// Represents an interactor which caches its result inside a shared state.
    /// And whenever the interactor is invoked, if there is already a cached result,
    /// it returns that cached result and never really executes.
    /// </summary>
    internal abstract class CachedStateInteractor<T> : InteractorBase<T>
    {
        private readonly ISharedInteractorState<T> state;

        public CachedStateInteractor(ILog log, ISharedInteractorState<T> state) : base(log)
        {
            this.state = state;
        }

        /// <summary>
        /// Once a value is stored, ExecuteCached never runs again for this shared state, even from
        /// a new interactor instance.
        /// </summary>
        protected override T ExecuteInteractor()
        {
            if (state.TryGet(out var result))
                return result;

            result = ExecuteCached();
            // The result is stored before returning so the next call takes the TryGet path.
            state.Value = result;
            return result;
        }

        protected abstract T ExecuteCached();
    }
}
