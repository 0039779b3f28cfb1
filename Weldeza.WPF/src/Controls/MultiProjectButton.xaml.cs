using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.WPF.Extensions;
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Controls
{
    /// <summary>
    /// Picks several projects (a goal's projects): the button lists the chosen ones and opens the
    /// project drop-down, which stays closed while selection is disabled.
    /// </summary>
    public partial class MultiProjectButton : ReactiveUserControl<MultiProjectDropDownViewModel>
    {
        public static readonly DependencyProperty IsSelectionEnabledProperty =
            DependencyProperty.Register(nameof(IsSelectionEnabled), typeof(bool), typeof(MultiProjectButton),
                new PropertyMetadata(true));

        public bool IsSelectionEnabled
        {
            get => (bool)GetValue(IsSelectionEnabledProperty);
            set => SetValue(IsSelectionEnabledProperty, value);
        }

        public MultiProjectButton()
        {
            InitializeComponent();

            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void setupViewModelSubscriptions(MultiProjectDropDownViewModel vm, CompositeDisposable d)
        {
            button.Events().Click
                .Where(_ => IsSelectionEnabled)
                .Subscribe(_ => vm.IsDropDownOpen.Accept(true))
                .DisposeWith(d);

            Observable.FromEventPattern(handler => popup.Closed += handler, handler => popup.Closed -= handler)
                .Subscribe(_ => vm.IsDropDownOpen.Accept(false))
                .DisposeWith(d);

            vm.IsDropDownOpen
                .ObserveOnMainThread()
                .Subscribe(isOpen =>
                {
                    popup.IsOpen = isOpen;
                    button.IsChecked = isOpen;
                })
                .DisposeWith(d);

            vm.Results
                .ObserveOnMainThread()
                .Subscribe(items => results.ItemsSource = items)
                .DisposeWith(d);

            vm.SelectedProjects
                .Select(projects => projects.IsEmpty
                    ? Weldeza.Shared.Resources.SelectProject
                    : string.Join(", ", projects.Select(project => project.Name)))
                .ObserveOnMainThread()
                .Subscribe(text => projectsTextBlock.Text = text)
                .DisposeWith(d);
        }
    }
}
