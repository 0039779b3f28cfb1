using System;

namespace Weldeza.Shared.Extensions.Reactive
{
    /// <summary>
    /// An observable that values can be pushed into. A relay never completes or fails.
    /// </summary>
    public interface IRelay<T> : IObservable<T>
    {
        void Accept(T value);
    }
}
