/*
 * Turns mouse and keyboard input on a canvas into vertical drag gestures by forwarding Y positions
 * to a DragCanvasController, whose observables it re-exposes. A left press takes focus and
 * captures the mouse, so moves and the release are seen even off the canvas. Escape, or a pointer
 * leaving the window horizontally, cancels the drag.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldeza.Shared.Extensions;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.Models;

namespace Weldeza.WPF.Controls
{
    internal class DragCanvas : Canvas
    {
        private readonly DragCanvasController controller;

        /// <summary>
        /// Found lazily: at initialization the canvas may not yet sit in a window, so mouseMove
        /// tries again.
        /// </summary>
        private Window window;

        public double DragThreshold
        {
            get => controller.DragThreshold;
            set => controller.DragThreshold = value;
        }

        public IObservable<Unit> DragStarted => controller.DragStarted;
        public IObservable<Unit> DragCancelled => controller.DragCancelled;
        public IObservable<DragActionPositioning> Dragging => controller.Dragging;
        public IObservable<DragActionPositioning> DragCompleted => controller.DragCompleted;

        public DragCanvas()
        {
            // Starts at the default threshold; DragThreshold passes a later value to the controller.
            controller = new DragCanvasController(0);

            Focusable = true;
            MouseLeftButtonDown += mouseDown;
            MouseLeftButtonUp += mouseUp;
            MouseMove += mouseMove;
            KeyDown += keyDown;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            window = Window.GetWindow(this);
        }

        private void mouseDown(object a, MouseEventArgs args)
        {
            Keyboard.Focus(this);
            // The press passes the raw Y, while moves and the release are clamped to
            // 0..ActualHeight; with a height of 200, a move at Y = 250 reports 200.
            controller.OnMouseDown(args.GetPosition(this).Y);
            CaptureMouse();
        }

        private void mouseUp(object a, MouseEventArgs args)
        {
            controller.OnMouseUp(getYCoordinate(args));
            ReleaseMouseCapture();
        }

        private void mouseMove(object a, MouseEventArgs args)
        {
            if (window == null) window = Window.GetWindow(this);

            var x = args.GetPosition(window).X;

            // Leaving the window's width cancels the drag, but the move is still forwarded below.
            if (window != null && (x < 0 || x > window.ActualWidth))
            {
                controller.CancelDragging();
            }

            controller.OnMouseMove(getYCoordinate(args));
        }

        private void keyDown(object a, KeyEventArgs args)
        {
            if (args.Key != Key.Escape) return;

            controller.CancelDragging();
            // Marking the key handled keeps Escape from reaching parent elements.
            args.Handled = true;
            ReleaseMouseCapture();
        }

        private double getYCoordinate(MouseEventArgs args) =>
            args.GetPosition(this).Y.Clamp(0, ActualHeight);
    }
}
