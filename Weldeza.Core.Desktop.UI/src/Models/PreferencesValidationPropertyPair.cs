/*
 * Pairs a validation helper with the preferences property it checks, exposing its validity
 * directly.
 */
using ReactiveUI.Validation.Helpers;

namespace Weldeza.Core.Desktop.UI.Models
{
    public record PreferencesValidationPropertyPair(ValidationHelper Validation, FocusablePreferencesPropertyType Property)
    {
        public bool IsValid => Validation.IsValid;
    }
}
