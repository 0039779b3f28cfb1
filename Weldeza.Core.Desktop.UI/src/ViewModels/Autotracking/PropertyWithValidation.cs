/*
 * Holds one editable value in a behaviour subject and ties a validation rule to it. Each Set
 * pushes the value to the change callback and, because this object is itself observable, to the
 * rule that tests isValid. Value and the implicit conversion read the latest value.
 */
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Extensions;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Weldeza.Core.Desktop.UI.ViewModels.Autotracking
{
    public class PropertyWithValidation<T, TViewModel> : IObservable<T> where TViewModel : IValidatableViewModel, IReactiveObject
    {
        private readonly BehaviorSubject<T> subject;

        public ValidationHelper Validation { get; }

        public PropertyWithValidation(
            T initialValue,
            Action<T> onChange,
            Func<T, bool> isValid,
            Func<T, string> validationMessage,
            TViewModel containingViewModel)
        {
            subject = new BehaviorSubject<T>(initialValue);
            // Subscribing to a BehaviorSubject replays its current value, so onChange runs once
            // with initialValue during construction.
            subject.Subscribe(onChange);
            Validation = ValidatableViewModelExtensions.ValidationRule<TViewModel, T>(
                containingViewModel,
                this,
                isValid,
                validationMessage
            );
        }

        public void Set(T value) => subject.OnNext(value);

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);

        public T Value => subject.Value;
        public static implicit operator T(PropertyWithValidation<T, TViewModel> property) => property.Value;
    }
}
