/*
 * Connects the create-project dialog to its view model on activation and shapes keyboard handling
 * so that keys meant for the clients drop-down don't act on the dialog. Two KeyDown subscriptions
 * on the root layout mark Enter as handled at all times, and mark Enter, Up and Down as handled
 * while the clients drop-down is open. The other subscriptions set the default workspace, keep the
 * client text and private flag in sync, move focus and show name validation. The dialog hides when
 * the view model asks. Each subscription is disposed with the activation.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.DropDowns;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;
using Key = System.Windows.Input.Key;

namespace Weldeza.WPF.Views;

public partial class CreateProjectDialog : ContentDialogViewBase<CreateProjectViewModel>
{
    /// <summary>
    /// Keys that are swallowed while the clients drop-down is open, so they stay with the
    /// drop-down.
    /// </summary>
    private static readonly Key[] preventEventPropagationForKeys = { Key.Enter, Key.Up, Key.Down };

    public CreateProjectDialog()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Enter never bubbles past the root layout while the dialog is active.
            rootLayout.Events().KeyDown
                .Where(args => args.Key == Key.Enter)
                .Subscribe(args => args.Handled = true)
                .DisposeWith(disposable);

            rootLayout.Events().KeyDown
                .Subscribe(preventClosingDialogIfDropDownIsOpen)
                .DisposeWith(disposable);

            ViewModel.CloseDialog
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            // On load, falls back to the view model's SelectedWorkspaceId only when nothing is
            // selected yet, so an existing choice is kept.
            workspacesDropDown.Events().Loaded
                .Subscribe(_ =>
                {
                    if (workspacesDropDown.SelectedValue is null)
                        workspacesDropDown.SelectedValue = ViewModel.SelectedWorkspaceId;
                })
                .DisposeWith(disposable);

            // A null client clears the text box instead of leaving the previous name.
            ViewModel.ClientsDropDown
                .ClientSelected
                .Select(client => client?.Name ?? "")
                .Subscribe(name => clientTextBox.Text = name)
                .DisposeWith(disposable);

            // Closes the drop-down when the popup loses keyboard focus, except when focus lands on
            // the create-new-client button.
            clientsPopup.Events().LostKeyboardFocus
                .Where(args => args.NewFocus != clientsPopup.createNewClientButton)
                .Subscribe(args =>
                {
                    ViewModel.ClientsDropDown.IsOpen = false;
                    ViewModel.ClientsDropDown.NormalizeSelectedClient();
                })
                .DisposeWith(disposable);

            this.Bind(
                    ViewModel,
                    vm => vm.ClientName,
                    view => view.clientTextBox.Text)
                .DisposeWith(disposable);

            this.Bind(
                    ViewModel,
                    vm => vm.IsPrivate,
                    view => view.privateProjectCheckbox.IsChecked)
                .DisposeWith(disposable);

            ViewModel.FocusOnName
                .Subscribe(_ => projectName.Focus())
                .DisposeWith(disposable);

            this.BindValidationError(
                    ViewModel,
                    vm => vm.ProjectNameValidation,
                    dialog => dialog.projectName)
                .DisposeWith(disposable);
        });
    }

    /// <summary>
    /// With the drop-down closed, Up, Down and every other key pass through untouched.
    /// </summary>
    private void preventClosingDialogIfDropDownIsOpen(KeyEventArgs args)
    {
        var shouldPreventEventPropagation = ViewModel.ClientsDropDown.IsOpen &&
                                            preventEventPropagationForKeys.Contains(args.Key);

        if (shouldPreventEventPropagation)
            args.Handled = true;
    }

    /// <summary>
    /// While Alt is held, WPF reports Key.System and puts the real key in SystemKey. For example,
    /// Ctrl+Enter gives ControlSelect, plain Enter gives Select, and any unlisted key gives None.
    /// </summary>
    private DropDownKeyboardOperation getOperationFromKey(KeyEventArgs args)
    {
        var key = args.Key == Key.System ? args.SystemKey : args.Key;
        var controlIsDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        return key switch
        {
            Key.Up => DropDownKeyboardOperation.Up,
            Key.Down => DropDownKeyboardOperation.Down,
            Key.Escape => DropDownKeyboardOperation.Close,
            Key.Enter when controlIsDown => DropDownKeyboardOperation.ControlSelect,
            Key.Enter => DropDownKeyboardOperation.Select,
            _ => DropDownKeyboardOperation.None
        };
    }

    /// <summary>
    /// A null tooltip removes any hint when creation is allowed; otherwise the denial message is
    /// shown on the save button.
    /// </summary>
    private void updateCreateButtonTooltip(bool isClientCreationAllowed)
    {
        saveProjectButton.ToolTip = isClientCreationAllowed
            ? null
            : new ToolTip { Content = Weldeza.Shared.Resources.ProjectCreationDeniedInWorkspace };
    }
}
