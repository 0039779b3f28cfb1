using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// A value that can be read now and observed for changes.
    /// </summary>
    public interface IObservableValue<T>
    {
        T CurrentValue { get; }

        /// <summary>
        /// Emits the current value on subscription, then each new value.
        /// </summary>
        IObservable<T> ValueObservable();
    }
}
