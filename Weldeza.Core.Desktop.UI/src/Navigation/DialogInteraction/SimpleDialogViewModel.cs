/*
 * Text dialog with a primary button and an optional close button and secondary button. Output
 * holds the nullable bool result after the dialog is shown.
 */
namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;

public record SimpleDialogViewModel(
    string? Title,
    string ContentText,
    string PrimaryButtonText,
    string? CloseButtonText = null,
    string? SecondaryButtonText = null
)
    : IOutputViewModel<bool?>
{
    public bool? Output { get; set; }
}
