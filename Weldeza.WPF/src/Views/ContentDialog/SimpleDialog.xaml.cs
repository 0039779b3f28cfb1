/*
 * Shows a simple prompt whose title, button texts and content are copied from
 * SimpleDialogViewModel on activation. The button the user pressed is written back to the view
 * model's Output as a nullable bool.
 */
using System.Reactive.Disposables;
using ModernWpf.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.WPF;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Views.ContentDialog;

public partial class SimpleDialog : ContentDialogViewBase<SimpleDialogViewModel>
{
    public SimpleDialog()
    {
        InitializeComponent();
        this.WhenActivated(_ =>
        {
            // The view model must be assigned before activation. The texts are copied once, so
            // later changes to the view model do not reach the dialog.
            Weldeza.Shared.Ensure.Argument.IsNotNull(ViewModel, nameof(ViewModel));
            Title = ViewModel.Title;
            PrimaryButtonText = ViewModel.PrimaryButtonText;
            CloseButtonText = ViewModel.CloseButtonText;
            SecondaryButtonText = ViewModel.SecondaryButtonText;
            ContentTextBlock.FormattedText = ViewModel.ContentText;
        });
    }

    protected override void OnContentDialogResultReceived(ContentDialogResult contentDialogResult)
    {
        // Primary maps to true and Secondary to false; any other result, such as a close without
        // either button, maps to null.
        ViewModel.Output = contentDialogResult switch
        {
            ContentDialogResult.Primary => true,
            ContentDialogResult.Secondary => false,
            _ => null
        };
    }
}
