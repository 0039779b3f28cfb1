/*
 * Turns mouse down, move and up calls, each carrying a vertical coordinate, into a drag lifecycle
 * published through four observables. OnMouseDown records the origin and emits DragStarted. Later
 * moves and the release are measured against that origin. Dragging and DragCompleted start firing
 * only once a measured Height has reached DragThreshold. The isDragging and mouseMovedEnough flags
 * are shared by every handler, so events appear only when calls come in down, move, up order.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Core.Desktop.UI.Models;

namespace Weldeza.Core.Desktop.UI
{
    /// <summary>
    /// Tracks a vertical drag from mouse down. Dragging and DragCompleted are only emitted once the
    /// movement has reached DragThreshold at least once.
    /// </summary>
    public class DragCanvasController
    {
        private readonly Subject<Unit> dragStarted = new Subject<Unit>();
        private readonly Subject<Unit> dragCancelled = new Subject<Unit>();
        private readonly Subject<DragActionPositioning> dragging = new Subject<DragActionPositioning>();
        private readonly Subject<DragActionPositioning> dragCompleted = new Subject<DragActionPositioning>();

        public double DragThreshold { get; set; }
        private bool isDragging = false;
        /// <summary>
        /// Latches true once any move reaches the threshold, so Dragging keeps firing even if the
        /// pointer later returns nearer the origin; mouse down and mouse up reset it.
        /// </summary>
        private bool mouseMovedEnough;

        private double originY;
        public IObservable<Unit> DragStarted { get; }
        public IObservable<Unit> DragCancelled { get; }
        public IObservable<DragActionPositioning> Dragging { get; }
        public IObservable<DragActionPositioning> DragCompleted { get; }

        public DragCanvasController(double dragThreshold)
        {
            DragThreshold = dragThreshold;

            DragStarted = dragStarted.AsObservable();
            Dragging = dragging.AsObservable();
            DragCompleted = dragCompleted.AsObservable();
            DragCancelled = dragCancelled.AsObservable();
        }

        public void OnMouseDown(double yCoordinate)
        {
            isDragging = true;
            mouseMovedEnough = false;

            originY = yCoordinate;
            dragStarted.OnNext(Unit.Default);
        }

        public void OnMouseMove(double yCoordinate)
        {
            if (!isDragging) return;

            var positioning = calculatePositioning(yCoordinate);
            // Example: with DragThreshold 5, a positioning whose Height is 3 emits nothing, while
            // a later one with Height 6 sets the latch and is emitted.
            if (positioning.Height >= DragThreshold)
                mouseMovedEnough = true;

            if (mouseMovedEnough)
                dragging.OnNext(positioning);
        }

        public void OnMouseUp(double yCoordinate)
        {
            if (!isDragging) return;

            // A press released without enough movement ends the drag with no DragCompleted,
            // although DragStarted was already emitted.
            if (mouseMovedEnough)
            {
                var dragEnd = calculatePositioning(yCoordinate);
                dragCompleted.OnNext(dragEnd);
            }
            mouseMovedEnough = false;
            isDragging = false;
        }

        public void CancelDragging()
        {
            // Cancelling before the threshold was reached does nothing and leaves isDragging set,
            // so a later mouse up still ends the drag.
            if (!isDragging || !mouseMovedEnough) return;

            dragCancelled.OnNext(Unit.Default);
            isDragging = false;
        }

        private DragActionPositioning calculatePositioning(double currentY)
            => new DragActionPositioning(originY, currentY);
    }
}
