using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Views
{
    /// <summary>
    /// What the timer and the edit dialog share: the description box with its drop-down, and the
    /// project, tag and sharing buttons, all following the entry being edited.
    /// </summary>
    internal static class EditableTimeEntryBindings
    {
        public static void Bind(
            IEditableTimeEntryViewModel viewModel,
            ExtendedTextBox descriptionTextBox,
            DescriptionDropDown descriptionDropDown,
            ProjectButton projectButton,
            TagButton tagButton,
            TimeEntrySharingButton timeEntrySharingButton,
            CompositeDisposable disposable)
        {
            descriptionDropDown.ViewModel = viewModel.DescriptionDropDown;
            descriptionDropDown.PopupPlacementTarget = descriptionTextBox;
            projectButton.ViewModel = viewModel;
            tagButton.ViewModel = viewModel;
            timeEntrySharingButton.ViewModel = viewModel;

            viewModel.Description
                .ObserveOnMainThread()
                .Where(description => description != descriptionTextBox.Text)
                .Subscribe(descriptionTextBox.SetText)
                .DisposeWith(disposable);

            descriptionTextBox.UserInput()
                .Subscribe(viewModel.DescriptionUserInput.Accept)
                .DisposeWith(disposable);

            Observable.Merge(
                    descriptionTextBox.Events().GotKeyboardFocus.Select(_ => true),
                    descriptionTextBox.Events().LostKeyboardFocus.Select(_ => false))
                .Subscribe(viewModel.IsDescriptionFocused.Accept)
                .DisposeWith(disposable);

            // Arrow keys, Enter and Escape steer the suggestions while the drop-down is open.
            descriptionTextBox.Events().PreviewKeyDown
                .Where(_ => descriptionDropDown.popup.IsOpen)
                .Select(args => (args, operation: args.Key.ToDropDownKeyboardOperation()))
                .Where(key => key.operation is not (Core.Desktop.UI.DropDowns.DropDownKeyboardOperation.None
                    or Core.Desktop.UI.DropDowns.DropDownKeyboardOperation.Left
                    or Core.Desktop.UI.DropDowns.DropDownKeyboardOperation.Right))
                .Subscribe(key =>
                {
                    key.args.Handled = true;
                    viewModel.DescriptionDropDown.KeyPressed.Accept(key.operation);
                })
                .DisposeWith(disposable);

            descriptionTextBox.Events().GotKeyboardFocus
                .Subscribe(_ => viewModel.DescriptionDropDown.TryOpeningDropDown.Accept())
                .DisposeWith(disposable);
        }
    }
}
