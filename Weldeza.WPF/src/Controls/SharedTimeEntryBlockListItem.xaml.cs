/*
 * Renders one suggested time entry block from a TimeEntryBlockViewModel. Each view model the
 * active control receives goes through setupViewModelSubscriptions, which sets height, colors,
 * texts, icons and the accept and dismiss commands, and adds the theme and duration subscriptions
 * to the disposable it is given. Visibility of the buttons and the duration panel depends only on
 * the block height read at setup.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;

namespace Weldeza.WPF.Controls
{
    public partial class SharedTimeEntryBlockListItem : ReactiveUserControl<TimeEntryBlockViewModel>
    {
        //Collapses on small heights
        private const double defaultCollapseThreshold = 45;
        /// <summary>
        /// Used instead of the default threshold for the duration panel when the view model has a
        /// project name.
        /// </summary>
        private const double projectCollapseThreshold = 60;

        public SharedTimeEntryBlockListItem()
        {
            InitializeComponent();

            // Subscriptions made here last only while the control is active and are disposed with
            // the activation disposable.
            this.WhenActivated(disposable =>
            {
                this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(disposable);
            });
        }

        private void setupViewModelSubscriptions(TimeEntryBlockViewModel viewModel, CompositeDisposable disposable)
        {
            setupBackground(viewModel, disposable);
            setupDescriptionPanel(viewModel);
            setupDurationPanel(viewModel, disposable);
            setupLimitedHeightVisibility(viewModel);

            // The view model is its own command parameter, so each command receives the block that
            // was acted on.
            acceptButton.Command = viewModel.AcceptTimeEntrySuggestion;
            acceptButton.CommandParameter = viewModel;
            dismissButton.Command = viewModel.DismissTimeEntrySuggestion;
            dismissButton.CommandParameter = viewModel;
        }

        private void setupBackground(TimeEntryBlockViewModel viewModel, CompositeDisposable disposable)
        {
            // Height is copied once, and later changes to viewModel.Height are not observed here.
            rootBorder.Height = viewModel.Height;

            rootBorder.Events().MouseLeftButtonDown
                .DoHandleEvent()
                .Subscribe()
                .DisposeWith(disposable);

            // Computes the brush when subscribed and again on every theme change, reading the
            // color from the control's current ViewModel.
            Theming.ThemeChanged
                .StartImmediately()
                .Select(_ => ViewModel.Color.ToAdjustedColor())
                .Subscribe(updateColors)
                .DisposeWith(disposable);
        }

        /// <summary>
        /// One brush colors the background and the project and task text, so they always match.
        /// </summary>
        private void updateColors(Color color)
        {
            var adjustedBrush = color.ToBrush();
            backgroundBorder.Background = adjustedBrush;
            projectTextBlock.Foreground = adjustedBrush;
            taskTextBlock.Foreground = adjustedBrush;
        }

        private void setupDescriptionPanel(TimeEntryBlockViewModel viewModel)
        {
            descriptionTextBlock.Visibility = viewModel.Description.CollapseIfNullOrEmpty();
            descriptionTextBlock.Text = viewModel.Description;

            projectInfoTextBlock.Visibility = viewModel.ProjectName.CollapseIfNullOrEmpty();
            projectTextBlock.Text = viewModel.ProjectName;
            taskTextBlock.Text = viewModel.TaskName.FormatTask();
            clientTextBlock.Text = viewModel.ClientName.FormatClient();
            // The description goes on the first line and project, task and client on the second.
            // Trim removes the leading newline when the description is empty, so an empty
            // description with project X starts with X.
            descriptionPanel.ToolTip = $"{viewModel.Description}\n{viewModel.ProjectName}{viewModel.TaskName.FormatTask()}{viewModel.ClientName.FormatClient()}".Trim();
        }

        private void setupDurationPanel(TimeEntryBlockViewModel viewModel, CompositeDisposable disposable)
        {
            tagIcon.Visibility = viewModel.HasTags.CollapseIfFalse();
            billableIcon.Visibility = viewModel.IsBillable.CollapseIfFalse();

            viewModel.DurationString
                .BindTo(this, view => view.durationTextBlock.Text)
                .DisposeWith(disposable);
            // Only shared suggestions carry invitees; for any other entry the invitee count text
            // is left unchanged.
            if (viewModel?.TimeEntry is not SharedTimeEntrySuggestion suggestion)
                return;
            inviteesCountTextBlock.Text = $"{suggestion.Invitees.Count}";
        }

        private void setupLimitedHeightVisibility(TimeEntryBlockViewModel viewModel)
        {
            var visibleIfAboveThreshold = (viewModel.Height < defaultCollapseThreshold).CollapseIfTrue();
            dismissButton.Visibility = visibleIfAboveThreshold;
            acceptButton.Visibility = visibleIfAboveThreshold;

            // A block with a project name needs a height of 60 instead of 45 to keep this panel.
            // At height 50 the panel hides if ProjectName is set and shows otherwise, while the
            // buttons above hide below 45 in both cases.
            durationPanel.Visibility = string.IsNullOrWhiteSpace(viewModel.ProjectName)
                ? (viewModel.Height < defaultCollapseThreshold).CollapseIfTrue()
                : (viewModel.Height < projectCollapseThreshold).CollapseIfTrue();
        }
    }
}
