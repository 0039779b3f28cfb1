/*
 * Moves an observable's notifications onto the ReactiveUI main-thread scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace Weldeza.WPF.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<TSource> ObserveOnMainThread<TSource>(this IObservable<TSource> source)
        {
            // Throws here when the method is called, not later at subscription.
            if (source is null)
                throw new ArgumentNullException(nameof(source));

            return source.ObserveOn(RxApp.MainThreadScheduler);
        }
    }
}
