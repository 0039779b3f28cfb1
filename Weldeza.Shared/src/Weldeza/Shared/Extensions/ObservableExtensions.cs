using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<Unit> SelectUnit<T>(this IObservable<T> source)
            => source.Select(_ => Unit.Default);

        public static IObservable<TOut> SelectValue<T, TOut>(this IObservable<T> source, TOut value)
            => source.Select(_ => value);

        /// <summary>
        /// Reads the value anew on every element.
        /// </summary>
        public static IObservable<TOut> SelectValue<T, TOut>(this IObservable<T> source, Func<TOut> getValue)
            => source.Select(_ => getValue());

        /// <summary>
        /// One subscription to the source shared by all subscribers, replaying the last
        /// bufferSize values to late ones; the source is dropped when nobody listens.
        /// </summary>
        public static IObservable<T> ShareReplay<T>(this IObservable<T> source, int bufferSize = 1)
            => source.Replay(bufferSize).RefCount();

        public static IObservable<T> Share<T>(this IObservable<T> source)
            => source.Publish().RefCount();

        /// <summary>
        /// Maps each value to an observable and follows only the latest one.
        /// </summary>
        public static IObservable<TOut> Switch<T, TOut>(this IObservable<T> source, Func<T, IObservable<TOut>> selector)
            => source.Select(selector).Switch();

        /// <summary>
        /// Passes a value when the value before it satisfies the predicate; the first value never
        /// passes.
        /// </summary>
        public static IObservable<T> WherePrevious<T>(this IObservable<T> source, Func<T, bool> predicate)
            => source.Buffer(2, 1).Where(pair => pair.Count == 2 && predicate(pair[0])).Select(pair => pair[1]);

        public static IObservable<T> WhereHasValue<T>(this IObservable<T?> source) where T : struct
            => source.Where(value => value.HasValue).Select(value => value.Value);

        public static IObservable<T> WhereHasValue<T>(this IObservable<T> source) where T : class
            => source.Where(value => value != null);

        /// <summary>
        /// Runs the action for the values that satisfy the predicate and passes every value on.
        /// </summary>
        public static IObservable<T> DoIf<T>(this IObservable<T> source, Func<T, bool> predicate, Action<T> action)
            => source.Do(value =>
            {
                if (predicate(value)) action(value);
            });

        public static IObservable<string> WhereNotNullOrEmpty(this IObservable<string> source)
            => source.Where(text => !string.IsNullOrEmpty(text));

        public static void CompleteWith<T>(this IObserver<T> observer, T value)
        {
            observer.OnNext(value);
            observer.OnCompleted();
        }

        public static T DisposedBy<T>(this T disposable, CompositeDisposable disposeBag) where T : IDisposable
        {
            disposeBag.Add(disposable);
            return disposable;
        }

        public static T DisposedBy<T>(this T disposable, Action<IDisposable> addToDisposeBag) where T : IDisposable
        {
            addToDisposeBag(disposable);
            return disposable;
        }
    }
}
