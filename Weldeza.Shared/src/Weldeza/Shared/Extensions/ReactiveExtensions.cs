using System;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Shared.Extensions
{
    public static class ReactiveExtensions
    {
        /// <summary>
        /// Forwards the values of the source into the relay; errors and completion stay out of it.
        /// </summary>
        public static IDisposable SubscribeWithRelay<T>(this IObservable<T> source, IRelay<T> relay)
            => source.Subscribe(relay.Accept, _ => { });
    }
}
