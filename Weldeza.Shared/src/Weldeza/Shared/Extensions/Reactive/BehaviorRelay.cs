using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace Weldeza.Shared.Extensions.Reactive
{
    /// <summary>
    /// Holds a current value and replays it to every new subscriber before later values.
    /// </summary>
    public class BehaviorRelay<T> : IRelay<T>
    {
        private readonly BehaviorSubject<T> subject;

        public T Value => subject.Value;

        public BehaviorRelay(T initial = default)
        {
            subject = new BehaviorSubject<T>(initial);
        }

        /// <summary>
        /// Also accepts every value the source emits (its errors and completion are ignored).
        /// </summary>
        public BehaviorRelay(T initial, IObservable<T> source) : this(initial)
        {
            source.Subscribe(Accept, _ => { });
        }

        public void Accept(T value) => subject.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class BehaviorRelay : BehaviorRelay<Unit>
    {
        public BehaviorRelay() : base(Unit.Default)
        {
        }

        public void Accept() => Accept(Unit.Default);

        public static BehaviorRelay<T> Default<T>(T value) => new(value);
    }
}
