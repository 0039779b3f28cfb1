// Stands in for ReactiveUI.Validation.Abstractions.IValidatableViewModel (ReactiveUI.Validation package).
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Abstractions
{
    public interface IValidatableViewModel
    {
        ValidationContext ValidationContext { get; }
    }
}
