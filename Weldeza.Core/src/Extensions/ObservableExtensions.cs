using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Weldeza.Core.Exceptions;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// A value together with the one before it. The initial value has no predecessor, so its
        /// Old is the default of T.
        /// </summary>
        public sealed record ObservableValueUpdate<T>(T Old, T New, bool IsInitialValue);

        /// <summary>
        /// Pairs every value after the first with the value before it.
        /// </summary>
        public static IObservable<ObservableValueUpdate<T>> ObserveUpdates<T>(this IObservable<T> source)
            => source.allUpdates().Where(update => !update.IsInitialValue);

        /// <summary>
        /// Lets a value through when the predicate accepts its update; the first value comes as
        /// an initial update.
        /// </summary>
        public static IObservable<T> WhereChanged<T>(this IObservable<T> source, Func<ObservableValueUpdate<T>, bool> predicate)
            => source.allUpdates().Where(predicate).Select(update => update.New);

        public static IObservable<T> WhereLatestFrom<T>(this IObservable<T> source, IObservable<bool> condition)
            => source.WhereLatestFrom(condition, (_, isTrue) => isTrue);

        public static IObservable<T> WhereLatestFrom<T, TOther>(this IObservable<T> source, IObservable<TOther> other, Func<TOther, bool> predicate)
            => source.WhereLatestFrom(other, (_, latest) => predicate(latest));

        /// <summary>
        /// Lets a value through when the predicate accepts it with the latest value of other; values
        /// that arrive before other has emitted are dropped.
        /// </summary>
        public static IObservable<T> WhereLatestFrom<T, TOther>(this IObservable<T> source, IObservable<TOther> other, Func<T, TOther, bool> predicate)
            => source
                .WithLatestFrom(other, (value, latest) => (value, latest))
                .Where(pair => predicate(pair.value, pair.latest))
                .Select(pair => pair.value);

        public static IObservable<TOther> SelectLatestFrom<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
            => source.WithLatestFrom(other, (_, latest) => latest);

        /// <summary>
        /// Emits the default value at once on subscription, before the source's own values.
        /// </summary>
        public static IObservable<T> StartImmediately<T>(this IObservable<T> source)
            => source.StartWith(default(T));

        /// <summary>
        /// Lets a value through and then drops everything that follows within the window.
        /// </summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan window, IScheduler scheduler)
            => Observable.Defer(() =>
            {
                var openAt = DateTimeOffset.MinValue;
                return source.Where(_ =>
                {
                    var now = scheduler.Now;
                    if (now < openAt)
                        return false;

                    openAt = now + window;
                    return true;
                });
            });

        /// <summary>
        /// Repeats the latest value every period, so time-based displays refresh between changes.
        /// </summary>
        public static IObservable<T> ReemitEvery<T>(this IObservable<T> source, TimeSpan period, IScheduler scheduler = null)
            => source
                .Select(value => Observable
                    .Interval(period, scheduler ?? DefaultScheduler.Instance)
                    .Select(_ => value)
                    .StartWith(value))
                .Switch();

        /// <summary>
        /// Repeats the latest value whenever the signal emits.
        /// </summary>
        public static IObservable<T> ReemitWhen<T, TSignal>(this IObservable<T> source, IObservable<TSignal> signal)
            => source
                .Select(value => signal.Select(_ => value).StartWith(value))
                .Switch();

        /// <summary>
        /// Turns a cold sequence hot: it is shared and keeps its latest value for late
        /// subscribers.
        /// </summary>
        /// <summary>
        /// A stream that holds the value and gives it to every subscriber.
        /// </summary>
        public static IObservable<T> EmitAsHotObservable<T>(this T value)
            => new System.Reactive.Subjects.BehaviorSubject<T>(value);

        public static IObservable<T> EmitAsHotObservable<T>(this IObservable<T> source)
        {
            var replayed = source.Replay(1);
            replayed.Connect();
            return replayed;
        }

        /// <summary>
        /// Never fails and delivers on the main scheduler, as UI bindings need: an error becomes
        /// the given value and ends the sequence.
        /// </summary>
        public static IObservable<T> AsDriver<T>(this IObservable<T> source, T onErrorReturn, ISchedulerProvider schedulerProvider)
            => source
                .Catch<T, Exception>(_ => Observable.Return(onErrorReturn))
                .ObserveOn(schedulerProvider.MainScheduler);

        public static IInteractor<IObservable<User>> GetCurrentUser(this IInteractorFactory interactorFactory)
            => interactorFactory.User.ObserveChanges();

        /// <summary>
        /// The default workspace, followed again whenever it changes; a missing one fails with
        /// MissingEntityException.
        /// </summary>
        public static IInteractor<IObservable<Workspace>> GetDefaultWorkspace(this IInteractorFactory interactorFactory)
            => new DefaultWorkspaceInteractor(interactorFactory);

        public static IInteractor<IObservable<Preferences>> Observe(this IPreferencesInteractorFactory preferencesInteractorFactory)
            => preferencesInteractorFactory.ObserveChanges();

        /// <summary>
        /// Wraps the interactor so an error of type TException in its sequence is written to the
        /// trace listeners with the message; the error itself reaches the subscriber unchanged.
        /// </summary>
        public static IInteractor<IObservable<T>> TrackException<TException, T>(this IInteractor<IObservable<T>> interactor, string message)
            where TException : Exception
            => new TrackingInteractor<TException, T>(interactor, message);

        private static IObservable<ObservableValueUpdate<T>> allUpdates<T>(this IObservable<T> source)
            => source.Scan(
                (ObservableValueUpdate<T>)null,
                (previous, value) => previous == null
                    ? new ObservableValueUpdate<T>(default, value, true)
                    : new ObservableValueUpdate<T>(previous.New, value, false));

        private sealed class DefaultWorkspaceInteractor : IInteractor<IObservable<Workspace>>
        {
            private readonly IInteractorFactory interactorFactory;

            public DefaultWorkspaceInteractor(IInteractorFactory interactorFactory)
            {
                this.interactorFactory = interactorFactory;
            }

            public IObservable<Workspace> Execute()
                => interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute()
                    .SelectMany(async id => await interactorFactory.Workspaces.GetById(id, EntityIdType.Local).Execute()
                        ?? throw new MissingEntityException("The default workspace is not stored."));
        }

        private sealed class TrackingInteractor<TException, T> : IInteractor<IObservable<T>>
            where TException : Exception
        {
            private readonly IInteractor<IObservable<T>> interactor;
            private readonly string message;

            public TrackingInteractor(IInteractor<IObservable<T>> interactor, string message)
            {
                this.interactor = interactor;
                this.message = message;
            }

            public IObservable<T> Execute()
                => interactor.Execute().Do(_ => { }, error =>
                {
                    if (error is TException)
                        Trace.TraceError($"{message}: {error}");
                });
        }
    }
}
