// Stands in for ReactiveUI.Validation.Extensions.ValidatableViewModelExtensions (ReactiveUI.Validation package).
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Extensions
{
    /// <summary>
    /// Each rule is registered in the view model's ValidationContext and re-evaluated on every value
    /// its observable yields; a message is asked for only when the value is invalid.
    /// </summary>
    public static class ValidatableViewModelExtensions
    {
        /// <summary>The property is valid while <paramref name="isValid"/> last yielded true.</summary>
        public static ValidationHelper ValidationRule<TViewModel, TProperty>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property,
            IObservable<bool> isValid,
            string message)
            where TViewModel : IReactiveObject, IValidatableViewModel
            => viewModel.ValidationRule(isValid, valid => valid, _ => message);

        public static ValidationHelper ValidationRule<TViewModel, TProperty, TValue>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property,
            IObservable<TValue> observable,
            Func<TValue, bool> isValid,
            Func<TValue, string> message)
            where TViewModel : IReactiveObject, IValidatableViewModel
            => viewModel.ValidationRule(observable, isValid, message);

        public static ValidationHelper ValidationRule<TViewModel, TValue>(
            this TViewModel viewModel,
            IObservable<TValue> observable,
            Func<TValue, bool> isValid,
            Func<TValue, string> message)
            where TViewModel : IReactiveObject, IValidatableViewModel
        {
            var states = observable.Select(value => isValid(value)
                ? ValidationState.Valid
                : new ValidationState(false, message(value)));
            return new ValidationHelper(states, viewModel.ValidationContext);
        }
    }
}
