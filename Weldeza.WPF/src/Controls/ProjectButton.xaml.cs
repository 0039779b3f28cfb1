/*
 * Shows a time entry's project, task and client on a toggle-style button and keeps that button's
 * checked state in step with the entry's project drop-down. When the view is activated, the view
 * model's project fields are formatted into the labels and turned into the IsFilled and
 * ProjectColor properties. Further subscriptions push those two properties on to the tooltip and
 * to the colored elements. Every subscription is disposed when the view deactivates.
 */
using System.Reactive.Disposables;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Shared.Models;
using Weldeza.WPF.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReactiveUI;
using Res = Weldeza.Shared.Resources;
using System;
using System.Reactive.Linq;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectButton
    {
        /// <summary>
        /// True only while the entry has a non-empty project name; it is set from the view model's
        /// project name and drives the tooltip.
        /// </summary>
        public static readonly DependencyProperty IsFilledProperty =
            DependencyProperty.Register(nameof(IsFilled), typeof(bool), typeof(ProjectButton), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Null when the entry has no project color, so the bound elements then get no brush.
        /// </summary>
        public static readonly DependencyProperty ProjectColorProperty =
            DependencyProperty.Register(nameof(ProjectColor), typeof(System.Windows.Media.Brush), typeof(ProjectButton), new PropertyMetadata(null));

        public bool IsFilled
        {
            get => (bool) GetValue(IsFilledProperty);
            set => SetValue(IsFilledProperty, value);
        }

        public System.Windows.Media.Brush ProjectColor
        {
            get => (System.Windows.Media.Brush) GetValue(ProjectColorProperty);
            set => SetValue(ProjectColorProperty, value);
        }

        public ProjectButton()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.WhenAnyViewModel(setupViewModelSubscriptions)
                    .DisposeWith(d);

                // A null tooltip hides it, so the select-project hint appears only while no
                // project is chosen.
                this.WhenAnyValue(view => view.IsFilled,
                        isFilled => isFilled ? null : Res.SelectProject)
                    .BindTo(this, view => view.button.ToolTip)
                    .DisposeWith(d);

                // The one ProjectColor brush is pushed to the circle and to three text elements
                // through separate bindings.
                this.WhenAnyValue(view => view.ProjectColor)
                    .BindTo(this, view => view.projectCircle.Fill)
                    .DisposeWith(d);

                this.WhenAnyValue(view => view.ProjectColor)
                    .BindTo(this, view => view.fullProjectTextBlock.Foreground)
                    .DisposeWith(d);

                this.WhenAnyValue(view => view.ProjectColor)
                    .BindTo(this, view => view.projectLabel.Foreground)
                    .DisposeWith(d);

                this.WhenAnyValue(view => view.ProjectColor)
                    .BindTo(this, view => view.taskLabel.Foreground)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// Shows the entry's project, task and client in the project's color and opens its project
        /// drop-down.
        /// </summary>
        private void setupViewModelSubscriptions(IEditableTimeEntryViewModel viewModel, CompositeDisposable disposable)
        {
            projectDropDown.ViewModel = viewModel.ProjectDropDown;

            // Sends the button's checked state at click time to the drop-down, so clicking opens
            // or closes it.
            button.Events().Click
                .Subscribe(_ => viewModel.ProjectDropDown.IsDropDownOpen.Accept(button.IsChecked == true))
                .DisposeWith(disposable);

            // Carries the drop-down's open state back to the button, switching to the main thread
            // before touching the control.
            viewModel.ProjectDropDown.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen => button.IsChecked = isOpen)
                .DisposeWith(disposable);

            viewModel.WhenAnyValue(vm => vm.ProjectName, vm => vm.TaskName, vm => vm.ClientName, vm => vm.ProjectColor)
                .ObserveOnMainThread()
                .Subscribe(project =>
                {
                    var (name, task, client, color) = project;
                    projectLabel.Text = name ?? "";
                    // For example, project "Site", task "Layout" and client "North" display as
                    // "Site", ": Layout" and " • North".
                    taskLabel.Text = string.IsNullOrEmpty(task) ? "" : $": {task}";
                    clientLabel.Text = string.IsNullOrEmpty(client) ? "" : $" \u2022 {client}";
                    // Must run before the icon line below, which reads IsFilled; the project icon
                    // is collapsed once a project is shown.
                    IsFilled = !string.IsNullOrEmpty(name);
                    ProjectColor = string.IsNullOrEmpty(color) ? null : color.ToAdjustedColor().ToBrush();
                    projectIcon.Visibility = IsFilled.CollapseIfTrue();
                })
                .DisposeWith(disposable);
        }

        private void copyProjectInfoToClipboard(object sender, RoutedEventArgs e)
        {
            // Joins the labels as displayed, separators included, so the example above copies
            // "Site: Layout • North".
            var stringToCopy = projectLabel.Text + taskLabel.Text + clientLabel.Text;

            // With no project, task or client, the clipboard is left untouched.
            if (string.IsNullOrEmpty(stringToCopy))
                return;

            Clipboard.SetText(stringToCopy);
        }

        /// <summary>
        /// The bool argument is ignored; any call just moves focus to the button.
        /// </summary>
        private void focusButton(bool _)
        {
            button.Focus();
        }
    }
}
