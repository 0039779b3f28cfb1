/*
 * Shows a client search drop-down whose state lives in a ClientsDropDownViewModel. On activation,
 * setupBindings wires view-model observables to the result list, popup, create-client button and
 * toggle, and ties each subscription to the activation's CompositeDisposable so they are released
 * on deactivation. Popup and toggle are both bound to IsOpen, so opening one opens the other, and
 * checking the toggle focuses the supplied ClientTextBox.
 */
using Weldeza.Core.Desktop.UI.DropDowns.Clients;
using ReactiveUI;
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class ClientsDropDown : ReactiveUserControl<ClientsDropDownViewModel>
    {
        /// <summary>
        /// Lets the hosting view supply the text box that gets focus when the drop-down opens; it
        /// has no default, so it stays null until assigned.
        /// </summary>
        public static readonly DependencyProperty ClientTextBoxProperty =
            DependencyProperty.Register(
                nameof(ClientTextBox),
                typeof(TextBox),
                typeof(ClientsDropDown));

        public TextBox ClientTextBox
        {
            get => (TextBox)GetValue(ClientTextBoxProperty);
            set => SetValue(ClientTextBoxProperty, value);
        }

        public ClientsDropDown()
        {
            InitializeComponent();

            // setupBindings dereferences ViewModel, so the view model has to be assigned by the
            // time the control is activated.
            this.WhenActivated(setupBindings);
        }

        private void setupBindings(CompositeDisposable disposable)
        {
            ViewModel.Results
                .Subscribe(clients =>
                {
                    results.ItemsSource = clients;
                })
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.IsOpen, view => view.popup.IsOpen)
                .DisposeWith(disposable);

            ViewModel.ResetScrollToTop
                .Subscribe(results.ResetScrollToTop())
                .DisposeWith(disposable);

            ViewModel.FocusedIndex
                .Subscribe(results.BringIndexIntoView())
                .DisposeWith(disposable);

            ViewModel.IsCreateNewClientButtonEnabled
                .BindTo(this, view => view.createNewClientButton.IsEnabled)
                .DisposeWith(disposable);

            // Inserts the current search term into the CreateNewClient resource format, so the
            // button label follows every change of the term.
            ViewModel.SearchTerm
                .Select(clientName => string.Format(Weldeza.Shared.Resources.CreateNewClient, clientName))
                .Subscribe(name => createNewItemTextBlock.Text = name)
                .DisposeWith(disposable);

            ViewModel.IsClientCreationAllowed
                .Subscribe(updateCreateButtonTooltip)
                .DisposeWith(disposable);

            // Each execution from this button receives ButtonClick as its parameter, the single
            // value the parameter observable yields.
            this.BindCommand(ViewModel, vm => vm.CreateNewClient, view => view.createNewClientButton, Observable.Return(Shared.Models.Analytics.EntityCreationAction.ButtonClick))
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.IsOpen, view => view.clientDropDownToggle.IsChecked)
                .DisposeWith(disposable);

            // GetValueOrDefault treats an indeterminate (null) toggle as unchecked; focus moves
            // only on true and requires ClientTextBox to have been assigned.
            this.WhenAnyValue(view => view.clientDropDownToggle.IsChecked)
                .Where(isChecked => isChecked.GetValueOrDefault())
                .Subscribe(_ => ClientTextBox.Focus())
                .DisposeWith(disposable);
        }

        private void updateCreateButtonTooltip(bool isClientCreationAllowed)
        {
            // A null tooltip removes the denial message once creation is allowed again.
            createNewClientButton.ToolTip = isClientCreationAllowed
                ? null
                : new ToolTip { Content = Weldeza.Shared.Resources.ClientCreationDeniedInWorkspace };
        }
    }
}
