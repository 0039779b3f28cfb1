/*
 * Wires the login screen to its LoginViewModel while the control is active: button commands, error
 * text and busy state are bound, and the view model's theme, URL, dialog and foreground streams
 * are subscribed. Every binding and subscription is added to the activation's disposable set, so
 * all are torn down when the view deactivates and rebuilt on the next activation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using static Weldeza.WPF.Extensions.VisibilityConverterExtensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;

namespace Weldeza.WPF.Views
{
    public partial class LoginView : ReactiveUserControl<LoginViewModel>
    {
        public LoginView()
        {
            InitializeComponent();
            // ViewModel is used directly inside this block, so it must be set before the view
            // activates.
            this.WhenActivated(d =>
            {
                ViewModel.Theme.Subscribe(theme => Theming.ApplyApplicationTheme(theme)).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.Login, v => v.loginButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SignUp, v => v.signupButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.SsoLogin, v => v.ssoLoginButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.GoogleLogin, v => v.googleLoginButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.AppleLogin, v => v.appleLoginButton)
                    .DisposeWith(d);

                // Each URL the view model emits is handed to Browser.OpenUrl.
                ViewModel.AccountsUrl
                    .Subscribe(Browser.OpenUrl)
                    .DisposeWith(d);

                ViewModel.AccountMismatchDialog
                    .BindToView(this)
                    .DisposeWith(d);

                ViewModel.IsLoggingIn
                    .BindTo(this, view => view.loginButton.IsInProgress)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.ErrorMessage, view => view.validationControl.Visibility, msg => msg.HideIfNullOrEmpty())
                    .DisposeWith(d);

                // Unlike the one-way binding above, this is two-way, so changes to ErrorText on
                // the control flow back into the view model.
                this.Bind(ViewModel, vm => vm.ErrorMessage, view => view.errorMessageControl.ErrorText)
                    .DisposeWith(d);

                // Inverted so the whole panel is disabled while a login runs, which blocks repeat
                // input.
                ViewModel.IsLoggingIn
                    .Select(isExecuting => !isExecuting)
                    .BindTo(this, view => view.mainStackPanel.IsEnabled)
                    .DisposeWith(d);

                // Looked up once per activation. GetWindow returns null if the control is not
                // hosted in a window, so the call below uses the null-conditional operator.
                var window = Window.GetWindow(this);

                ViewModel.BringAppToForeground
                    .Subscribe(_ =>
                    {
                        window?.Activate();
                    })
                    .DisposeWith(d);
            });
        }
    }
}
