using System;
using System.Reactive.Linq;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Shared
{
    /// <summary>
    /// An observable value fed by a source observable; CurrentValue is the latest value the source
    /// emitted (default until its first value).
    /// </summary>
    public abstract class RelayObservableValue<T> : IObservableValue<T>
    {
        private readonly BehaviorRelay<T> relay;

        protected RelayObservableValue(IObservable<T> source)
        {
            relay = new BehaviorRelay<T>(default, source);
        }

        public T CurrentValue => relay.Value;

        public IObservable<T> ValueObservable() => relay.AsObservable();
    }
}
