/*
 * Shows the selected project as a toggle with a label, a colour dot and a clear button, and keeps
 * it in step with a ProjectComboBoxViewModel. Once the view is activated with a view model, it
 * wires up subscriptions that are disposed together with the activation. The toggle's checked
 * state and the dropdown's IsDropDownOpen relay are synced both ways: clicks push into the relay,
 * and relay changes set IsChecked on the main thread.
 */
using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Extensions;
using ReactiveUI;
using Weldeza.WPF.Extensions;
using System;
using System.Reactive.Linq;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectComboBox : ReactiveUserControl<ProjectComboBoxViewModel>
    {
        public string PlaceholderText { get; set; }

        public ProjectComboBox()
        {
            InitializeComponent();

            // Everything set up in setupViewModelSubscriptions is tied to activation through d, so
            // it is released when the view deactivates.
            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void setupViewModelSubscriptions(ProjectComboBoxViewModel viewModel, CompositeDisposable disposable)
        {
            projectDropDown.ViewModel = viewModel.ProjectDropdownViewModel;

            // A click has already flipped IsChecked, so the relay gets the new state, and a null
            // IsChecked counts as closed.
            projectComboBox.Events().Click
                .Subscribe(_ => viewModel.ProjectDropdownViewModel.IsDropDownOpen.Accept(projectComboBox.IsChecked == true))
                .DisposeWith(disposable);

            // Observed on the main thread before touching the toggle, because WPF controls may
            // only be changed on their UI thread.
            viewModel.ProjectDropdownViewModel.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen => projectComboBox.IsChecked = isOpen)
                .DisposeWith(disposable);

            viewModel.WhenAnyValue(vm => vm.Label, vm => vm.Color, vm => vm.IsVisible)
                .ObserveOnMainThread()
                .Subscribe(project =>
                {
                    projectLabelTextBlock.Text = project.Item1;
                    // An empty or null label shows the placeholder and hides the clear button, and
                    // a non-empty label does the reverse.
                    placeholderTextBlock.Visibility = project.Item1.ShowIfNullOrEmpty();
                    clearProjectButton.Visibility = project.Item1.CollapseIfNullOrEmpty();
                    updateColorCircle(project.Item2, project.Item3);
                })
                .DisposeWith(disposable);

            this.BindCommand(viewModel, vm => vm.ClearSelectionCommand, view => view.clearProjectButton)
                .DisposeWith(disposable);
        }

        private void updateColorCircle(string color, bool isVisible)
        {
            projectColorCircle.Visibility = isVisible.CollapseIfFalse();
            // A null colour keeps the previous fill, while visibility is still updated from
            // isVisible.
            if (color != null)
            {
                projectColorCircle.Fill = color?.ToAdjustedColor().ToBrush();
            }
        }
    }
}
