/*
 * Renders one goal as a card: a circular progress ring, an icon, its name, progress text, a sync
 * indicator and one status panel, plus edit, delete and reports menu commands. On activation each
 * view model assigned to the view goes through setupViewModelSubscriptions, whose subscriptions
 * share a CompositeDisposable that is disposed with the activation. Text, colours and the ring
 * geometry are computed once from the view model at that point rather than observed. The ring is
 * an arc path drawn over a background ellipse, so both must use the same brush and radius.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Models.Goals;
using Weldeza.WPF.Extensions;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Geometry = System.Windows.Media.Geometry;
using EllipseGeometry = System.Windows.Media.EllipseGeometry;
using PathGeometry = System.Windows.Media.PathGeometry;
using ArcSegment = System.Windows.Media.ArcSegment;
using PathFigure = System.Windows.Media.PathFigure;
using PathSegment = System.Windows.Media.PathSegment;
using SweepDirection = System.Windows.Media.SweepDirection;

namespace Weldeza.WPF.Controls;

public sealed partial class GoalItem
{
    /// <summary>
    /// The ring geometry assumes a 32-unit square canvas whose centre and radius are all half of
    /// it, so these values must match the size of the ring elements.
    /// </summary>
    private const double progressDiameter = 32;
    private const double centerX = progressDiameter / 2;
    private const double centerY = progressDiameter / 2;
    private const double radius = progressDiameter / 2;
    private const double strokeThickness = 4;

    public GoalItem()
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

    private void setupViewModelSubscriptions(GoalViewModel viewModel, CompositeDisposable disposable)
    {
        // DataContext is set so that bindings inside the card resolve against this view model as
        // well as the code-behind assignments.
        DataContext = viewModel;

        viewModel.EditGoalDialog
            .BindToView(this)
            .DisposeWith(disposable);

        EditMenuItem.Command = viewModel.EditGoal;

        viewModel.DeleteGoalDialog
            .BindToView(this)
            .DisposeWith(disposable);

        DeleteMenuItem.Command = viewModel.DeleteGoal;

        ReportsMenuItem.Command = viewModel.ViewReports;

        // We cannot execute command because we need to know the user browser
        ViewModel.ViewReports
            .Subscribe(Shared.Extensions.Browser.OpenUrl)
            .DisposeWith(disposable);

        // A left click anywhere on the card runs the same EditGoal command as the edit menu item.
        this.Events().MouseLeftButtonClick().InvokeCommand(viewModel.EditGoal)
            .DisposeWith(disposable);

        // These are one-time snapshots; a change to the view model after activation is not
        // reflected unless the view model is assigned again.
        NameTextBlock.Text = viewModel.Name;
        IconControl.Content = viewModel.GoalIcon.ToIconResource();
        ProgressTextBlock.Text = viewModel.ProgressText;
        SyncStatusIcon.Visibility = (viewModel.SyncStatus == Shared.SyncStatus.Syncing).CollapseIfFalse();

        updateProgressColor(viewModel);
        updateProgressPath(viewModel.ProgressPercentage);
        updateStatusPanel(viewModel);
    }

    private void updateProgressColor(GoalViewModel viewModel)
    {
        // Reached and Failed are checked first, so they win over the progress rule. Otherwise the
        // ring warns when progress points the wrong way: under 50% on a MoreThan goal (for example
        // 30% with MoreThan gives Warning) or at 50% or more on a LessThan goal (70% with LessThan
        // gives Warning); anything else gets the accent brush.
        var progressColor = viewModel.Status switch
        {
            GoalStatus.Reached => "Brush.Success",
            GoalStatus.Failed => "Brush.Error",
            _ when (viewModel.ProgressPercentage < 50
                ? viewModel.Comparison == GoalComparison.MoreThan
                : viewModel.Comparison == GoalComparison.LessThan) => "Brush.Warning",
            _ => "Brush.Accent"
        };

        // SetResourceReference looks up the brush by key as a dynamic resource, so the colour
        // follows resource changes such as a theme switch; ring, background and icon share it so
        // they stay in step.
        BackgroundProgressEllipse.SetResourceReference(Shape.StrokeProperty, progressColor);
        ProgressPath.SetResourceReference(Shape.StrokeProperty, progressColor);
        IconControl.SetResourceReference(Control.ForegroundProperty, progressColor);
    }

    private void updateStatusPanel(GoalViewModel viewModel)
    {
        OnStreakStatusPanel.Visibility = (viewModel.Status == GoalStatus.OnAStreak).CollapseIfFalse();
        OnStreakTextBlock.Text = $"{viewModel.Streak} 🔥";
        KeepGoingStatusPanel.Visibility = (viewModel.Status == GoalStatus.KeepGoing).CollapseIfFalse();
        OnTrackStatusPanel.Visibility = (viewModel.Status == GoalStatus.OnTrack).CollapseIfFalse();
        ReachedStatusPanel.Visibility = (viewModel.Status == GoalStatus.Reached).CollapseIfFalse();
        FailedStatusPanel.Visibility = (viewModel.Status == GoalStatus.Failed).CollapseIfFalse();
    }

    private void updateProgressPath(int value)
    {
        // At 0% no arc is drawn at all, leaving only the background ellipse. The radius is inset
        // by 2, half of the stroke thickness, so the stroke stays inside the 32-unit canvas.
        ProgressPath.Visibility = (value == 0).CollapseIfTrue();
        var ellipseRadius = radius - 2;

        // A full circle gets its own geometry because an arc whose start and end points coincide
        // would draw nothing.
        if (value == 100)
        {
            ProgressPath.Data = new EllipseGeometry(
                new Point(centerX, centerY), ellipseRadius, ellipseRadius
            );
            return;
        }

        // Progress maps to a clockwise angle measured from the top of the circle. For 25%: the
        // angle is π/2, finalX = 16 + 14 * 1 = 30 and finalY = 16 - 14 * 0 = 16, so the arc runs
        // from the top point (16, 2) to the right edge (30, 16).
        var angle = (value / 100d) * 2 * Math.PI;
        var finalX = centerX + ellipseRadius * Math.Sin(angle);
        var finalY = centerY - ellipseRadius * Math.Cos(angle);
        // Above 50% the arc spans more than half the circle, so the large-arc flag is needed;
        // without it WPF would draw the shorter arc between the same two points.
        var isLargeArc = value > 50;

        var geometry = new PathGeometry(
            new[]
            {
                new PathFigure(
                    new Point(centerX, centerY - ellipseRadius),
                    new PathSegment[]
                    {
                        new ArcSegment(
                            new Point(finalX, finalY),
                            new Size(ellipseRadius, ellipseRadius),
                            0,
                            isLargeArc,
                            SweepDirection.Clockwise,
                            true
                        )
                    },
                    false
                )
            }
        );

        ProgressPath.Data = geometry;
    }
}
