namespace Weldeza.Core.Interactors
{
    /// <summary>
    /// Untyped view of a shared state, so states of different value types fit one dictionary.
    /// </summary>
    internal interface ISharedInteractorState
    {
    }
}
