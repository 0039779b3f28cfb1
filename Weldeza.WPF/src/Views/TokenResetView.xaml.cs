/*
 * Wires the token-reset view model to its controls while the view is active: text flows one way
 * into the view, buttons run the view model's commands, and the log-in progress flag drives both
 * the button and the panel.
 */
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace Weldeza.WPF.Views;

public partial class TokenResetView : ReactiveUserControl<TokenResetViewModel>
{
    public TokenResetView()
    {
        InitializeComponent();

        // Every binding is added to d, so all of them are disposed together when the view
        // deactivates and are not doubled when this block runs again on reactivation.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.InstructionText, view => view.instructionTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.LogIn, view => view.logInButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.LogOut, view => view.logOutButton)
                .DisposeWith(d);

            ViewModel.IsLoggingIn
                .BindTo(this, view => view.logInButton.IsInProgress)
                .DisposeWith(d);

            // Inverted so the panel is disabled for as long as a log-in runs, e.g. true gives
            // IsEnabled false.
            ViewModel.IsLoggingIn
                .Select(isExecuting => !isExecuting)
                .BindTo(this, view => view.mainStackPanel.IsEnabled)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, x => x.ErrorMessage, view => view.validationControl.Visibility, msg => msg.HideIfNullOrEmpty())
                .DisposeWith(d);

            this.OneWayBind(ViewModel, x => x.ErrorMessage, view => view.errorMessageControl.ErrorText)
                .DisposeWith(d);

            // Each URL the view model emits is opened in the browser.
            ViewModel.AccountsUrl
                .Subscribe(Browser.OpenUrl)
                .DisposeWith(d);

            ViewModel.AccountMismatchDialog
                .BindToView(this)
                .DisposeWith(d);
        });
    }
}
