// Stands in for ReactiveUI.Validation.States.ValidationState (ReactiveUI.Validation package).
using ReactiveUI.Validation.Collections;

namespace ReactiveUI.Validation.States
{
    public class ValidationState : IValidationState
    {
        /// <summary>A valid state, with no messages.</summary>
        public static readonly IValidationState Valid = new ValidationState(true, null);

        /// <summary>
        /// Public in the package.
        /// </summary>
        internal ValidationState(bool isValid, string message)
        {
            IsValid = isValid;
            Text = new ValidationText(isValid || message == null ? new string[0] : new[] { message });
        }

        public bool IsValid { get; }

        public IValidationText Text { get; }
    }
}
