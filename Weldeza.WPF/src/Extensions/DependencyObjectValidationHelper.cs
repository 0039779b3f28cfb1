/*
 * Shows ReactiveUI validation states as WPF validation errors on any DependencyObject, so standard
 * error templates and Validation.GetErrors reflect them. WPF keeps its error add and remove
 * methods non-public, so they are looked up by reflection once and turned into delegates in static
 * fields. DisplayValidation syncs the element's errors to a state in two passes: remove stale
 * errors, then add missing messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.States;

namespace Weldeza.WPF.Extensions
{
    public static class DependencyObjectValidationHelper
    {
        /// <summary>
        /// If a lookup returns null, CreateDelegate throws during type initialization and every
        /// member of this class fails with TypeInitializationException.
        /// </summary>
        private static readonly MethodInfo addValidationErrorMethod = typeof(Validation)
            .GetMethod("AddValidationError", BindingFlags.Static | BindingFlags.NonPublic);

        private static readonly Action<ValidationError, DependencyObject, bool> addValidationErrorAction = (Action<ValidationError, DependencyObject, bool>)
            Delegate.CreateDelegate(typeof(Action<ValidationError, DependencyObject, bool>), addValidationErrorMethod);

        private static readonly MethodInfo removeValidationErrorMethod = typeof(Validation)
            .GetMethod("RemoveValidationError", BindingFlags.Static | BindingFlags.NonPublic);

        private static readonly Action<ValidationError, DependencyObject, bool> removeValidationErrorAction = (Action<ValidationError, DependencyObject, bool>)
            Delegate.CreateDelegate(typeof(Action<ValidationError, DependencyObject, bool>), removeValidationErrorMethod);

        public static void AddValidationError(this DependencyObject targetElement, ValidationError validationError)
            => addValidationErrorAction(validationError, targetElement, true);

        public static void RemoveValidationError(this DependencyObject targetElement, ValidationError validationError)
            => removeValidationErrorAction(validationError, targetElement, true);

        /// <summary>
        /// Displays validation for the provided validation state
        /// </summary>
        /// <param name="uiElement">The element that should receive the validation error</param>
        /// <param name="validationState">The validation state to display</param>
        public static void DisplayValidation(this DependencyObject uiElement, IValidationState validationState)
        {
            // Adds missing errors and removes unwanted ones.
            foreach (var validationError in uiElement.getErrorsExcept(validationState.Text).ToArray())
            {
                // The errors are copied with ToArray first because Validation.GetErrors returns a
                // live collection that removal changes during enumeration.
                uiElement.RemoveValidationError(validationError);
            }

            // If the state is valid we will have removed all validation errors so we should return here.
            if (validationState.IsValid)
            {
                return;
            }

            // Each added ValidationError needs a binding; this one has the element itself as
            // Source.
            var binding = new Binding() { Source = uiElement, Mode = BindingMode.OneWayToSource };

            // Example: element shows "A" and "B", state is invalid with "B" and "C"; the first
            // pass removed "A", "B" is kept, and only "C" is added here, so no message appears
            // twice.
            foreach (var error in validationState.Text.Where(err => !uiElement.containsError(err)).ToArray())
            {
                uiElement.AddValidationError(new ValidationError(
                    new NotifyDataErrorValidationRule(), binding, error, null));
            }
        }

        /// <summary>
        /// Calling Equals on ErrorContent is reached only after the first pass in DisplayValidation
        /// removed every error with null content.
        /// </summary>
        private static bool containsError(this DependencyObject targetElement, string errorText)
            => Validation.GetErrors(targetElement).Any(err => err.ErrorContent.Equals(errorText));

        /// <summary>
        /// Selects errors with null content or whose text is not among the state's messages,
        /// comparing by ToString.
        /// </summary>
        private static IEnumerable<ValidationError> getErrorsExcept(this DependencyObject targetElement, IValidationText messages)
            => Validation.GetErrors(targetElement).Where(err => err.ErrorContent == null || !messages.Contains(err.ErrorContent.ToString()));
    }
}
