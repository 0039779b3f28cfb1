/*
 * Dialog that splits a time entry in two as the user drags a horizontal thumb over a fixed-size
 * panel. The panel's drag area stands for the entry's duration. The thumb's top offset becomes
 * FirstPartHeight and the rest of the area becomes SecondPartHeight, while the part times and
 * durations come back through one-way bindings. On activation the dialog sizes the panel and
 * places the thumb at the step boundary nearest half the duration; after that it snaps every drag
 * to whole steps. It hides on Cancel, on a click away, or once the Split command produces a value.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ReactiveUI;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;
using Weldeza.WPF.Views.ContentDialog;
using UIExtensions = Weldeza.WPF.Extensions.ObservableExtensions;

namespace Weldeza.WPF.Views
{
    public partial class SplitTimeEntryDialog : ContentDialogViewBase<SplitTimeEntryDialogViewModel>
    {
        private static readonly double backgroundOpacity = 0.26;
        private static readonly double splitPanelHeight = 158;
        private static readonly double splitPanelWidth = 220;
        private static readonly double splitThumbHeight = 6;
        /// <summary>
        /// Thumb offsets range over 158 - 6 = 152 units, so the thumb never runs past the panel's
        /// bottom edge.
        /// </summary>
        private static readonly double splitDragAreaHeight = splitPanelHeight - splitThumbHeight;

        public SplitTimeEntryDialog()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                ViewModel.HideStartAndEndTimes
                         .ObserveOnMainThread()
                         .Subscribe(updateVisibilityOfTimeControls)
                         .DisposeWith(disposable);

                // The canvas, border and thumb take their sizes from the same constants that the
                // drag math uses, so the visible panel and the offsets agree.
                SplitCanvas.Height = splitPanelHeight;
                SplitCanvas.Width = splitPanelWidth;

                SplitBorder.Height = splitPanelHeight;
                SplitBorder.Width = splitPanelWidth;

                SplitThumb.Height = splitThumbHeight;
                SplitThumb.Width = splitPanelWidth;

                // Description and project info are copied once rather than bound, so both halves
                // show the entry's text as it was at activation.
                FirstPartDescription.Text = ViewModel.Description;
                SecondPartDescription.Text = ViewModel.Description;

                FirstPartProjectInfo.Text = ViewModel.ProjectInfo;
                SecondPartProjectInfo.Text = ViewModel.ProjectInfo;

                SplitThumb
                    .Events()
                    .DragDelta
                    .Subscribe(onDragDelta)
                    .DisposeWith(disposable);

                // The project colour is adjusted again for each theme before the brushes are
                // rebuilt.
                Services.Theming.ThemeChanged
                    .StartImmediately()
                    .Select(_ => ViewModel.ProjectColor.ToAdjustedColor())
                    .Subscribe(updateColors)
                    .DisposeWith(disposable);

                ClickedAway
                    .Subscribe(_ => Hide())
                    .DisposeWith(disposable);

                CancelButton.Events().Click
                    .Subscribe(_ => Hide())
                    .DisposeWith(disposable);

                // Hides the dialog after each value the Split command produces.
                ViewModel.Split
                    .Subscribe(_ => Hide())
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.Split, view => view.SplitButton)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.FirstPartStartStopTimeString, view => view.FirstPartStartStopTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SecondPartStartStopTimeString, view => view.SecondPartStartStopTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.FirstPartDurationString, view => view.FirstPartDurationTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SecondPartDurationString, view => view.SecondPartDurationTextBlock.Text)
                    .DisposeWith(disposable);

                // This runs last, after the panel is sized. It also gives the thumb its
                // Canvas.Top, which onDragDelta reads back as the drag's starting point.
                setInitialSplitHeight();
            });
        }

        private void setInitialSplitHeight()
        {
            var durationInSeconds = ViewModel.Duration.TotalSeconds;
            var stepInSeconds = ViewModel.SplitStep.TotalSeconds;

            // Half the duration is snapped to the nearer whole step. For 1000 s with 300 s steps:
            // half = 500, remainder = 200, bottom = 300, top = 600.
            var durationHalfOfDuration = durationInSeconds / 2;
            var remainderHalfDuration = durationHalfOfDuration % stepInSeconds;
            var bottomDistanceToSplit = durationHalfOfDuration - remainderHalfDuration;
            var topDistanceToSplit = durationHalfOfDuration + stepInSeconds - remainderHalfDuration;

            // The top candidate wins unless it is strictly farther away. Here 100 > 200 is false,
            // so the split is at 600 s; equal distances also pick the top.
            var recalculatedSplitDistance = topDistanceToSplit - durationHalfOfDuration > durationHalfOfDuration - bottomDistanceToSplit
                ? bottomDistanceToSplit
                : topDistanceToSplit;

            // Seconds become panel units: 600 × 152 / 1000 = 91.2.
            var height = recalculatedSplitDistance * (splitDragAreaHeight / durationInSeconds);
            updateSplitHeights(height);
        }

        private void onDragDelta(DragDeltaEventArgs e)
        {
            var targetTop = Canvas.GetTop(SplitThumb) + e.VerticalChange;

            var durationInSeconds = ViewModel.Duration.TotalSeconds;
            var stepInSeconds = ViewModel.SplitStep.TotalSeconds;

            // One step in panel units. For 3600 s with 300 s steps this is 300 × 152 / 3600 ≈
            // 12.67.
            var stepHeight = stepInSeconds * (splitDragAreaHeight / durationInSeconds);
            var canvasHeight =  durationInSeconds % stepHeight == 0
                ? durationInSeconds
                : durationInSeconds - durationInSeconds % stepHeight + stepHeight;

            var heightWithInSplitRange = canvasHeight * (splitDragAreaHeight / (durationInSeconds + stepInSeconds));
            // The target is rounded to the nearest step. A target of 40 gives round(40 / 12.67) =
            // round(3.16) = 3, so the offset is 38.
            var snappedHeight = Math.Round(targetTop / stepHeight) * stepHeight;

            // Offsets below one step or above the computed upper limit are rejected and the thumb
            // stays put, so the first part never shrinks below one step.
            if (snappedHeight < stepHeight || snappedHeight > heightWithInSplitRange)
            {
                e.Handled = true;
                return;
            }

            updateSplitHeights(snappedHeight);
        }

        private void updateSplitHeights(double verticalOffset)
        {
            // The two heights always add up to the 152-unit drag area.
            ViewModel.FirstPartHeight = verticalOffset;
            ViewModel.SecondPartHeight = splitDragAreaHeight - verticalOffset;

            Canvas.SetTop(SplitThumb, verticalOffset);
        }

        private void updateColors(Weldeza.Shared.Color color)
        {
            var brush = color.ToBrush();
            FirstPartProjectInfo.Foreground = brush;
            SecondPartProjectInfo.Foreground = brush;

            // Text uses the full colour, while the panel background uses it at 26% opacity.
            var backgroundBrush = color.ToBrush(backgroundOpacity);
            SplitBorder.Background = backgroundBrush;
        }

        private void updateVisibilityOfTimeControls(bool hideStartAndEndTimes)
        {
            // Only the start–stop labels are hidden; the duration labels stay visible.
            FirstPartStartStopTextBlock.Visibility = hideStartAndEndTimes.CollapseIfTrue();
            SecondPartStartStopTextBlock.Visibility = hideStartAndEndTimes.CollapseIfTrue();
        }
    }
}
