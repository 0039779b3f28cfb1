using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace Weldeza.Shared.Extensions.Reactive
{
    /// <summary>
    /// Passes each accepted value to the current subscribers; late subscribers get only later
    /// values.
    /// </summary>
    public class Relay<T> : IRelay<T>
    {
        private readonly Subject<T> subject = new();

        public void Accept(T value) => subject.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public class Relay : Relay<Unit>
    {
        public void Accept() => Accept(Unit.Default);
    }
}
