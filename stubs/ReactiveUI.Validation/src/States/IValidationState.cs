// Stands in for ReactiveUI.Validation.States.IValidationState (ReactiveUI.Validation package).
using ReactiveUI.Validation.Collections;

namespace ReactiveUI.Validation.States
{
    public interface IValidationState
    {
        bool IsValid { get; }

        IValidationText Text { get; }
    }
}
