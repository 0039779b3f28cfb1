/*
 * Scrolls a ScrollViewer while the left button is held and the pointer is dragged outside the
 * viewer's content. Each press starts a stream of pointer Y positions that ends at the next left
 * button release. A move is kept only while the latest hit test says the pointer is outside the
 * content and the pointer keeps moving away from the viewer's top edge. Each kept step shifts the
 * vertical offset by Speed times the step.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using Weldeza.Core.Extensions;

namespace Weldeza.WPF.Behaviors
{
    public class ScrollOnMouseDragBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// Multiplier for each vertical pointer step. With the default of 2, a 10-unit move scrolls
        /// 20 units.
        /// </summary>
        public double Speed { get; set; } = 2;

        private readonly CompositeDisposable disposable = new CompositeDisposable();

        protected override void OnAttached()
        {
            base.OnAttached();

            var stopDrag = AssociatedObject.Events().PreviewMouseLeftButtonUp;

            var startDrag = AssociatedObject.Events().PreviewMouseMove
                .Select(args => args.GetPosition(AssociatedObject).Y)
                .ObserveUpdates()
                .TakeUntil(stopDrag);

            var isOutside = AssociatedObject.Events().PreviewMouseMove
                .Select(isMouseOutside);

            // SelectMany starts a fresh move sequence for each press, and each sequence ends at
            // the next left button release.
            AssociatedObject.Events().PreviewMouseLeftButtonDown
                .SelectMany(_ => startDrag)
                .WhereLatestFrom(isOutside)
                .Where(isValidDirection)
                .Select(calculateVerticalOffset)
                .Subscribe(AssociatedObject.ScrollToVerticalOffset)
                .DisposeWith(disposable);
        }

        protected override void OnDetaching()
        {
            disposable.Dispose();
            base.OnDetaching();
        }

        private bool isMouseOutside(MouseEventArgs args)
        {
            // Starts as true, so a point that hits nothing counts as outside.
            bool isOutside = true;

            VisualTreeHelper.HitTest(
                AssociatedObject,
                dependencyObject => HitTestFilterBehavior.Continue,
                result =>
                {
                    // The result callback stops at the first hit reported, so this checks whether the
                    // topmost hit lies outside the viewer's content.
                    isOutside = !(AssociatedObject.Content is Visual content && content.IsAncestorOf(result.VisualHit));
                    return HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(args.GetPosition(AssociatedObject)));

            return isOutside;
        }

        private static bool isValidDirection(Weldeza.Core.Extensions.ObservableExtensions.ObservableValueUpdate<double> update)
        {
            // Y is measured from the viewer's top. Old 40, New 50 passes (below the top, moving
            // down). Old -5, New -12 passes (above the top, moving up). Old 50, New 45 is dropped.
            return (update.New > 0 && update.New > update.Old) || (update.New < 0 && update.New < update.Old);
        }

        private double calculateVerticalOffset(Weldeza.Core.Extensions.ObservableExtensions.ObservableValueUpdate<double> update)
        {
            // With offset 100, Speed 2 and a step from -5 to -12, the target offset is 100 + 2 ×
            // -7 = 86.
            return AssociatedObject.VerticalOffset + Speed * (update.New - update.Old);
        }
    }
}
