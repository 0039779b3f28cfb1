/*
 * Wires the create-favorite dialog to its view model once the view is activated. It hands view
 * models to the project and tag combo boxes and binds the description and both checkboxes two-way.
 * Enter and the create button both run the CreateFavorite command, and the dialog hides on a close
 * request or a command result. Every subscription is tied to the activation's disposable, so all
 * of them end when the view is deactivated.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Shared.Extensions.Reactive;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Views;

public partial class CreateFavoriteDialog : ContentDialogViewBase<CreateFavoriteViewModel>
{
    public CreateFavoriteDialog()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            // Makes the XAML bindings resolve against the same view model that the code-behind
            // bindings use.
            DataContext = ViewModel;

            ProjectComboBox.ViewModel = ViewModel.ProjectComboBoxViewModel;
            ProjectComboBox.PlaceholderText = Weldeza.Shared.Resources.SelectProject;

            TagComboBox.ViewModel = ViewModel.TagComboBoxViewModel;
            TagComboBox.PlaceholderText = Weldeza.Shared.Resources.AddTags;

            // Enter pressed anywhere inside the root layout runs the same CreateFavorite command
            // as the button, with the key event turned into a unit parameter.
            RootLayout.Events().KeyDown
                .Where(args => args.Key == System.Windows.Input.Key.Enter)
                .DoHandleEvent()
                .SelectUnit()
                .InvokeCommand(ViewModel.CreateFavorite)
                .DisposeWith(disposable);

            // Hides the dialog either when the view model asks or when CreateFavorite emits a
            // result that passes WhereHasValue; other command emissions leave it open.
            Observable
                .Merge(
                    ViewModel.CloseDialog,
                    ViewModel.CreateFavorite.WhereHasValue().SelectUnit()
                )
                .Subscribe(_ => Hide())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.CreateFavorite, view => view.CreateFavoriteButton)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.Description, view => view.FavoriteDescription.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.IsBillable, view => view.IsBillableCheckBox.IsChecked)
                .DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.IsPublic, view => view.IsPublicCheckBox.IsChecked)
                .DisposeWith(disposable);

            ViewModel.FocusOnDescription
                .Subscribe(_ => FavoriteDescription.Focus())
                .DisposeWith(disposable);

            this.BindValidationError(
                    ViewModel,
                    vm => vm.FavoriteValidation,
                    view => view.FavoriteDescription)
                .DisposeWith(disposable);

            // CollapseIfFalse maps false to a collapsed visibility. ObserveOnMainThread is needed
            // because WPF element properties may only be set on the UI thread.
            ViewModel.CanCreatePublicFavorites
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .ObserveOnMainThread()
                .Subscribe(updatePublicControlsVisibility)
                .DisposeWith(disposable);

            FavoriteDescription.FocusDispatched();
        });
    }

    /// <summary>
    /// Shows or hides the public checkbox and its info element together, so they always appear as a
    /// pair.
    /// </summary>
    private void updatePublicControlsVisibility(System.Windows.Visibility visibility)
    {
        IsPublicCheckBox.Visibility = visibility;
        IsPublicInfo.Visibility = visibility;
    }
}
