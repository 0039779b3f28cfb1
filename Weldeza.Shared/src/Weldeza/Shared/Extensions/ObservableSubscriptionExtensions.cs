using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Weldeza.Shared.Extensions
{
    /// <summary>
    /// Subscribe overloads for handlers that ignore the value, take a combined tuple as separate
    /// arguments, or are asynchronous; an asynchronous handler runs to completion before the next
    /// value is handled.
    /// </summary>
    public static class ObservableSubscriptionExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action onNext)
            => source.Subscribe(_ => onNext());

        public static IDisposable Subscribe<T>(this IObservable<T> source, Func<Task> onNext)
            => source.Select(_ => Observable.FromAsync(onNext)).Concat().Subscribe();

        public static IDisposable Subscribe<T1, T2>(this IObservable<(T1, T2)> source, Action<T1, T2> onNext)
            => source.Subscribe(pair => onNext(pair.Item1, pair.Item2));

        public static IDisposable Subscribe<T1, T2>(this IObservable<(T1, T2)> source, Func<T1, T2, Task> onNext)
            => source.Select(pair => Observable.FromAsync(() => onNext(pair.Item1, pair.Item2))).Concat().Subscribe();

        public static IDisposable Subscribe<T1, T2, T3>(this IObservable<(T1, T2, T3)> source, Action<T1, T2, T3> onNext)
            => source.Subscribe(triple => onNext(triple.Item1, triple.Item2, triple.Item3));

        /// <summary>
        /// Emits the source's latest value whenever either side changes while the latest condition
        /// is true.
        /// </summary>
        public static IObservable<T> CombineLatestWhere<T>(this IObservable<T> source, IObservable<bool> condition)
            => source
                .CombineLatest(condition, (value, isTrue) => (value, isTrue))
                .Where(pair => pair.isTrue)
                .Select(pair => pair.value);

        /// <summary>
        /// WithLatestFrom over two other sequences; values arriving before both have emitted are
        /// dropped.
        /// </summary>
        public static IObservable<TResult> WithLatestFrom<T, T1, T2, TResult>(
            this IObservable<T> source, IObservable<T1> first, IObservable<T2> second, Func<T, T1, T2, TResult> selector)
            => source
                .WithLatestFrom(first.CombineLatest(second, (a, b) => (a, b)), (value, latest) => selector(value, latest.a, latest.b));
    }
}
