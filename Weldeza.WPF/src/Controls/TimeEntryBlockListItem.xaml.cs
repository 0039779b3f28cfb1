/*
 * Shows one time entry as a block in the calendar. The block can be resized by dragging its top
 * and bottom grips. When the control is activated, setupViewModelBindings receives the view model
 * and a CompositeDisposable. Plain values such as the background, context menu items, icon
 * visibility and text are set once for that view model. The reactive pieces are subscribed and
 * added to that CompositeDisposable: the duration text, the tooltips, the layout that depends on
 * height, and the resize grips. Grip drags set IsDragged, send each vertical change to the view
 * model's resize methods, and save when the drag ends.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views;
using ReactiveUI;
using Size = System.Drawing.Size;
using Math = System.Math;
using Weldeza.Shared.Model.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class TimeEntryBlockListItem : ReactiveUserControl<TimeEntryBlockViewModel>
    {
        /// <summary>
        /// Separates the lines of the description tooltip and ends the sync and lock messages.
        /// </summary>
        private const string newLine = "\n";

        /// <summary>
        /// Opacity of the flat fill used for entries that are not running.
        /// </summary>
        public const double BackgroundOpacity = 0.26;

        /// <summary>
        /// Used for both the square fill and the stripe in the running pattern, so where they
        /// overlap the stripe shows darker.
        /// </summary>
        public const double RunningTimeEntryBackgroundOpacity = 0.15;

        public TimeEntryBlockListItem()
        {
            InitializeComponent();

            this.WhenActivated(disposable => this.WhenAnyViewModel(setupViewModelBindings).DisposeWith(disposable));
        }

        /// <summary>
        /// Only the three helpers that return an IDisposable hold subscriptions. The others set
        /// properties once from the view model's current values.
        /// </summary>
        private void setupViewModelBindings(TimeEntryBlockViewModel viewModel, CompositeDisposable disposable)
        {
            setBackgroundColor(viewModel);
            setContextMenuItemsVisibility(viewModel);
            setDescriptionPanelBindings(viewModel).DisposeWith(disposable);
            setDurationPanelBindings(viewModel).DisposeWith(disposable);
            setupResizing(viewModel).DisposeWith(disposable);
        }

        private void setBackgroundColor(TimeEntryBlockViewModel viewModel)
        {
            // A running entry gets a striped brush instead of the flat translucent fill.
            timeEntryBlockBackground.Background = viewModel.IsRunning
                ? getBackgroundForRunningEntry(viewModel.Color.ToAdjustedColor())
                : viewModel.Color.ToAdjustedColor().ToBrush(opacity: BackgroundOpacity);

            timeEntryBlockBackgroundBorder.Stroke = viewModel.Color.ToAdjustedColor().ToBrush();
            // A running entry gets a border on the left, top and right only. Other entries get no
            // border thickness.
            timeEntryBlockBackground.BorderThickness = viewModel.IsRunning ? new Thickness(1, 1, 1, 0) : new Thickness(0);
        }

        private void setContextMenuItemsVisibility(TimeEntryBlockViewModel viewModel)
        {
            splitMenuItem.Visibility = viewModel.IsSplitTimeEntryAvailable.CollapseIfFalse();
            pinAsFavoriteMenuItem.Visibility = viewModel.AreFavoritesAvailable.CollapseIfFalse();
            // Both of these options only apply when entries overlap, so they share the
            // IsOverlapping check.
            changeFirstTimeEntryStopMenuItem.Visibility = viewModel.IsOverlapping.CollapseIfFalse();
            changeLastTimeEntryStartMenuItem.Visibility = viewModel.IsOverlapping.CollapseIfFalse();
        }

        private IDisposable setDescriptionPanelBindings(TimeEntryBlockViewModel viewModel)
        {
            var disposable = new CompositeDisposable();

            // Height is read once here. For example, a block 15 high hides the description panel,
            // and later height changes do not update this.
            DescriptionPanel.Visibility = (viewModel.Height < 20).CollapseIfTrue();
            descriptionTextBlock.Visibility = viewModel.Description.CollapseIfNullOrEmpty();
            descriptionTextBlock.Text = viewModel.Description;

            projectTextBlock.Text = viewModel.ProjectName;
            projectTextBlock.Foreground = viewModel.Color.ToAdjustedLabel().ToBrush();
            taskTextBlock.Text = viewModel.TaskName.FormatTask();
            taskTextBlock.Foreground = viewModel.Color.ToAdjustedLabel().ToBrush();
            clientTextBlock.Text = viewModel.ClientName.FormatClient();

            projectInfoTextBlock.Visibility = viewModel.ProjectName.CollapseIfNullOrEmpty();

            // Flat project text for the tooltip, built from the same formatted task and client
            // strings as the text blocks above.
            var projectInfo = viewModel.ProjectName + viewModel.TaskName.FormatTask() + viewModel.ClientName.FormatClient();
            // An observable that rebuilds the duration line each time DurationString emits. It
            // feeds both tooltips below.
            var durationInfo = viewModel.DurationString
                .Select(durationString => getDurationInfoString(durationString, viewModel));
            var tagsInfo = viewModel.HasTags ? viewModel.TagNames.FormatTags() : string.Empty;
            var billableInfo = viewModel.IsBillable ? Weldeza.Shared.Resources.Billable : string.Empty;
            // Both messages are empty when their flag is false.
            var syncError = viewModel.IsNotSynced ? Weldeza.Shared.Resources.TimeEntryIsNotSyncedYet + newLine : string.Empty;
            var lockedMessage = viewModel.IsLocked ? Weldeza.Shared.Resources.TimeEntryIsLocked + newLine : string.Empty;

            // The tooltip lists, in order: the sync error, the lock message, the description, the
            // project info and the duration. Last comes a line that joins tags and billable with "
            // • ".
            durationInfo
                .Select(durInfo => TimeEntryFormattingExtensions.FormatStringWithSeparator(newLine, new[] { syncError, lockedMessage, viewModel.Description, projectInfo, durInfo, TimeEntryFormattingExtensions.FormatStringWithSeparator(" • ", new[] { tagsInfo, billableInfo }) }))
                .BindTo(this, view => view.DescriptionPanelToolTip.Content)
                .DisposeWith(disposable);

            durationInfo
                .BindTo(this, view => view.durationTextBlock.ToolTip)
                .DisposeWith(disposable);

            // The duration panel is disabled for locked entries. ShowOnDisabled lets the tooltips
            // still appear on disabled elements.
            ToolTipService.SetShowOnDisabled(durationTextBlock, true);

            tagIcon.ToolTip = tagsInfo;
            ToolTipService.SetShowOnDisabled(tagIcon, true);

            billableIcon.ToolTip = billableInfo;
            ToolTipService.SetShowOnDisabled(billableIcon, true);

            inviteesIcon.ToolTip = viewModel.InviteesTooltip;
            ToolTipService.SetShowOnDisabled(inviteesIcon, true);

            return disposable;
        }

        /// <summary>
        /// For example, "1:30" with times 9:00 and 10:30 gives "1:30 (9:00 - 10:30)", or just
        /// "1:30" when the times are hidden.
        /// </summary>
        private static string getDurationInfoString(string durationString, TimeEntryBlockViewModel viewModel)
            => viewModel.HideStartAndEndTimes
                ? durationString
                : $"{durationString} ({viewModel.StartTimeString} - {viewModel.EndTimeString})";

        private IDisposable setDurationPanelBindings(TimeEntryBlockViewModel viewModel)
        {
            var disposable = new CompositeDisposable();
            tagIcon.Visibility = viewModel.HasTags.CollapseIfFalse();
            billableIcon.Visibility = viewModel.IsBillable.CollapseIfFalse();
            inviteesIcon.Visibility = viewModel.HasInvitees.CollapseIfFalse();
            viewModel.DurationString.BindTo(this, view => view.durationTextBlock.Text).DisposeWith(disposable);
            notSyncedIcon.Visibility = viewModel.IsNotSynced.CollapseIfFalse();
            lockedIcon.Visibility = viewModel.IsLocked.CollapseIfFalse();
            durationPanel.IsEnabled = !viewModel.IsLocked;

            // Compares the measured height of the description and project text with the block
            // height. It is true when the block is at least 65 high, or when at least 20 is left
            // below the text. For example, a height of 50 with 40 of text leaves 10, so the result
            // is false.
            var descriptionVisibilityObservable =
                this.WhenAnyValue(view => view.descriptionTextBlock.ActualHeight, view => view.projectInfoTextBlock.ActualHeight, (h1, h2) => h1 + h2)
                .CombineLatest(viewModel.WhenAnyValue(vm => vm.Height), (descHeight, totalHeight) => (totalHeight >= 65) || ((totalHeight - descHeight) >= 20));

            // The duration row takes 20 when it fits and collapses to 0 otherwise.
            descriptionVisibilityObservable
                .Select(isVisible => isVisible ? new GridLength(20) : new GridLength(0))
                .BindTo(this, view => view.DurationAreaRow.Height)
                .DisposeWith(disposable);

            descriptionVisibilityObservable
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.durationPanel.Visibility)
                .DisposeWith(disposable);

            // StartWith emits the current height, so CombineLatest produces a value before the
            // first SizeChanged event.
            var descriptionHeightObservable =
                DescriptionPanel.Events().SizeChanged.Select(s => s.NewSize.Height)
                    .StartWith(DescriptionPanel.ActualHeight);

            // Shows the shadow when the duration panel is visible but overlaps the description
            // panel. For example, a height of 70 with a 60-high panel is visible because 70 is at
            // least 65, and 70 minus 60 is 10, which is under 20. The view model's Height is read
            // each time this runs.
            descriptionVisibilityObservable.CombineLatest(descriptionHeightObservable,
                (isVisible, height) => isVisible && (viewModel.Height - height) < 20)
            .Select(VisibilityConverterExtensions.CollapseIfFalse)
            .BindTo(this, view => view.durationPanelShadow.Visibility)
            .DisposeWith(disposable);

            return disposable;
        }

        /// <summary>
        /// Builds a 10-by-10 tile: a translucent square with a vertical line through its centre.
        /// Rotating the brush 45 degrees turns the tiled lines into diagonal stripes.
        /// </summary>
        private static Brush getBackgroundForRunningEntry(Weldeza.Shared.Color color)
        {
            var brush = new VisualBrush
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 10, 10),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute
            };

            var rectangle = new System.Windows.Shapes.Rectangle
            {
                Width = 10,
                Height = 10,
                Fill = color.ToBrush(RunningTimeEntryBackgroundOpacity)
            };

            var path = new System.Windows.Shapes.Path
            {
                Data = new LineGeometry(new Point(5, 0), new Point(5, 10)),
                Stroke = color.ToBrush(RunningTimeEntryBackgroundOpacity),
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            };

            var collection = new System.Windows.Controls.Canvas();
            collection.Children.Add(rectangle);
            collection.Children.Add(path);

            brush.Transform = new RotateTransform(45, 0.5, 0.5);
            brush.Visual = collection;

            return brush;
        }

        private IDisposable setupResizing(TimeEntryBlockViewModel viewModel)
        {
            var disposable = new CompositeDisposable();

            // The root border follows the view model's height, so resize changes show up
            // immediately.
            viewModel.WhenAnyValue(vm => vm.Height)
                .BindTo(this, v => v.rootBorder.Height)
                .DisposeWith(disposable);

            // IsDragged stays true for the whole drag. It drives the tooltip adorner below.
            ThumbTop.Events()
                .DragStarted
                .Subscribe(_ => viewModel.IsDragged = true)
                .DisposeWith(disposable);
            ThumbTop.Events()
               .DragCompleted
               .Subscribe(_ =>
               {
                   viewModel.IsDragged = false;
                   // TopResize applies each delta live during the drag. The change is saved only
                   // once, when the drag completes, and is marked as a start-time edit.
                   viewModel.SaveDurationChange(Core.Analytics.TimeEntryChangeElement.StartTime);
               })
               .DisposeWith(disposable);
            ThumbTop.Events()
                .DragDelta
                .Subscribe(delta => viewModel.TopResize(delta.VerticalChange))
                .DisposeWith(disposable);

            // DistinctUntilChanged stops repeated add or remove calls. HideStartAndEndTimes is
            // checked on each change, so no adorner is shown while the times are hidden.
            ViewModel
               .WhenAnyValue(x => x.IsDragged)
               .DistinctUntilChanged()
               .Where(_ => !viewModel.HideStartAndEndTimes)
               .Subscribe(updateDragTooltipAdorner)
               .DisposeWith(disposable);

            // The height updates are moved to the main thread because updateThumbHeight sets
            // properties on the grip controls.
            viewModel
               .HeightObservable
               .ObserveOnMainThread()
               .Subscribe(updateThumbHeight)
               .DisposeWith(disposable);

            // The bottom grip disappears whenever the view model says the bottom cannot be
            // resized.
            viewModel.CanResizeOnBottom
                .Select(VisibilityConverterExtensions.CollapseIfFalse)
                .BindTo(this, view => view.ThumbBottom.Visibility)
                .DisposeWith(disposable);

            ThumbBottom.Events()
                .DragStarted
                .Subscribe(_ => viewModel.IsDragged = true)
                .DisposeWith(disposable);
            ThumbBottom.Events()
                .DragCompleted
                .Subscribe(_ =>
                {
                    viewModel.IsDragged = false;
                    // Same pattern as the top grip, but the change is saved as a stop-time edit.
                    viewModel.SaveDurationChange(Core.Analytics.TimeEntryChangeElement.StopTime);
                })
                .DisposeWith(disposable);
            ThumbBottom.Events()
                .DragDelta
                .Subscribe(delta => viewModel.BottomResize(delta.VerticalChange))
                .DisposeWith(disposable);

            return disposable;
        }

        private void updateThumbHeight(double blockHeight)
        {
            // The grips grow in proportion to the block height, divided by the factor, until they
            // reach the maximum height. Both grips always share the same height.
            var height = Math.Min(CalendarUiConstants.MaxThumbHeight, blockHeight / CalendarUiConstants.ThumbHeightFactor);

            ThumbTop.Height = height;
            ThumbBottom.Height = height;
        }

        private void updateDragTooltipAdorner(bool isDragged)
        {
            // The drag tooltip adorner is present only while a grip is being dragged.
            if (isDragged) this.AddAdorner<DragToCreateTooltipAdorner>();
            else this.RemoveAdorner<DragToCreateTooltipAdorner>();
        }
    }
}
