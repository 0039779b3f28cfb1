/*
 * Shows the collapsible goals section: a header with an add button and a count label, then either
 * the list of goals or a no-goals message. Its own visibility, the expanded state, the list and
 * the count follow the view model's properties and observables, and the add button gets a tooltip
 * whenever it is disabled. As in GoalItem, each view model assigned to the view gets its own
 * subscriptions, which are disposed together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls;

public sealed partial class GoalsView
{
    public GoalsView()
    {
        InitializeComponent();

        this.WhenActivated([SuppressMessage("ReSharper", "AccessToDisposedClosure")] (disposable) =>
        {
            this.WhenAnyViewModel(
                (viewModel, viewModelDisposable) =>
                    setupViewModelSubscriptions(viewModel, viewModelDisposable)
            ).DisposeWith(disposable);
        });
    }

    private void setupViewModelSubscriptions(GoalsViewModel viewModel, CompositeDisposable disposable)
    {
        // With no view model there is nothing to bind, and every subscription below would fail.
        if (viewModel == null) return;

        viewModel.CreateGoalDialog
            .BindToView(this)
            .DisposeWith(disposable);

        // IsVisible is moved onto the main thread before it reaches Visibility, since WPF element
        // properties must be set from their UI thread.
        viewModel.WhenAnyValue(vm => vm.IsVisible)
            .Select(isVisible => isVisible ? Visibility.Visible : Visibility.Collapsed)
            .ObserveOnMainThread()
            .Subscribe(visibility => Visibility = visibility)
            .DisposeWith(disposable);

        // This binding goes both ways, so the toggle button both shows and changes IsExpanded,
        // while the subscription below collapses the content to match.
        this.Bind(viewModel, vm => vm.IsExpanded, v => v.ExpandCollapseButton.IsChecked)
            .DisposeWith(disposable);

        viewModel.WhenAnyValue(vm => vm.IsExpanded)
            .Select(isExpanded => isExpanded ? Visibility.Visible : Visibility.Collapsed)
            .BindTo(this, v => v.ContentPanel.Visibility)
            .DisposeWith(disposable);

        this.BindCommand(viewModel, vm => vm.AddGoal, v => v.AddGoalButton)
            .DisposeWith(disposable);

        // HasGoals drives two opposite visibilities, so exactly one of the message and the list is
        // shown at a time.
        viewModel.HasGoals
            .Select(hasGoals => hasGoals ? Visibility.Collapsed : Visibility.Visible)
            .BindTo(this, view => view.NoGoalsTextBlock.Visibility)
            .DisposeWith(disposable);

        viewModel.HasGoals
            .Select(hasGoals => hasGoals ? Visibility.Visible : Visibility.Collapsed)
            .BindTo(this, view => view.GoalsItemsControl.Visibility)
            .DisposeWith(disposable);

        this.OneWayBind(viewModel, vm => vm.Goals, v => v.GoalsItemsControl.ItemsSource)
            .DisposeWith(disposable);

        viewModel.GoalsCount
            .Subscribe(updateCountLabel)
            .DisposeWith(disposable);

        this.WhenAnyValue(view => view.AddGoalButton.IsEnabled)
            .Subscribe(updateAddButtonTooltip)
            .DisposeWith(disposable);
    }

    /// <summary>
    /// For 3 goals the label reads "(3/4)"; 4 is the same maximum that the disabled-button tooltip
    /// reports. A count of zero or less clears the label.
    /// </summary>
    private void updateCountLabel(int goalsCount)
    {
        if (goalsCount > 0)
        {
            CountTextBlock.Text = $"({goalsCount}/{4})";
            return;
        }

        CountTextBlock.Text = "";
    }

    private void updateAddButtonTooltip(bool isEnabled)
    {
        // A null tooltip removes the hint while the button is enabled; a disabled button explains
        // that the goal limit has been reached.
        AddGoalButton.ToolTip = isEnabled
            ? null
            : new ToolTip { Content = string.Format(Shared.Resources.GoalsExceedMaximumAmount, 4) };
    }
}
