/*
 * Typed shared interactor state with a settable Value, conditional initialization and TryGet.
 */
namespace Weldeza.Core.Interactors
{
    internal interface ISharedInteractorState<T> : ISharedInteractorState
    {
        T Value { get; set; }

        bool InitializeIfUnset(T state);

        bool TryGet(out T state);
    }
}
