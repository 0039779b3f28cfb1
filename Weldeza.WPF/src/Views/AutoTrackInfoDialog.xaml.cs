/*
 * Once the dialog is activated, it copies its title, button text, message and auto-track button
 * view model from its view model in one pass, and hides itself when the user clicks away.
 */
using System;
using System.Reactive.Disposables;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.WPF.Views.ContentDialog;
using ReactiveUI;

namespace Weldeza.WPF.Views
{
    public partial class AutoTrackInfoDialog : ContentDialogViewBase<AutoTrackInfoDialogViewModel> 
    {
        public AutoTrackInfoDialog()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // These are one-time assignments, not bindings, so later changes on the view model
                // do not reach the dialog.
                Title = ViewModel.Title;
                PrimaryButtonText = ViewModel.PrimaryButtonText;
                MessageTextBlock.Text = ViewModel.ContentText;
                AutoTrackButton.ViewModel = ViewModel.AutoTrackButtonViewModel;

                // The subscription is disposed with the activation, so a deactivated dialog stops
                // reacting to clicks outside it.
                ClickedAway.Subscribe(_ => Hide()).DisposeWith(d);
            });
        }
    }
}
