// Stands in for ReactiveUI.Validation.Helpers.ValidationHelper (ReactiveUI.Validation package).
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Helpers
{
    /// <summary>
    /// One rule: follows the states its source yields, replays the latest to new subscribers of
    /// ValidationChanged, and is valid until its source first yields a state. Disposing it drops it
    /// from its context.
    /// </summary>
    public class ValidationHelper : IDisposable
    {
        private readonly ReplaySubject<IValidationState> states = new ReplaySubject<IValidationState>(1);
        private readonly ValidationContext context;
        private readonly IDisposable subscription;
        private volatile IValidationState current = ValidationState.Valid;

        internal ValidationHelper(IObservable<IValidationState> source, ValidationContext context)
        {
            this.context = context;
            context.Add(this);
            subscription = source.Subscribe(state =>
            {
                current = state;
                states.OnNext(state);
            });
        }

        public bool IsValid => current.IsValid;

        public IObservable<IValidationState> ValidationChanged => states.AsObservable();

        public void Dispose()
        {
            subscription.Dispose();
            context.Remove(this);
            states.OnCompleted();
        }
    }
}
