/*
 * Turns mouse events from RxUIElementEvents into Unit streams for scrolling up or down and for
 * left-button clicks.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Extensions
{
    public static class RxUIElementsEventsExtensions
    {
        public static IObservable<Unit> ScrollDown(
            this RxUIElementEvents events,
            ModifierKeys? modifiers = null,
            bool handled = true
        ) => events
            .PreviewMouseWheel
            .Where(_ => modifiers == null || (Keyboard.Modifiers == modifiers))
            .Where(args => args.Delta < 0)
            .Do(args => args.Handled = handled)
            .SelectUnit();

        public static IObservable<Unit> ScrollUp(
            this RxUIElementEvents events,
            ModifierKeys? modifiers = null,
            bool handled = true
        ) => events
            .PreviewMouseWheel
            .Where(_ => modifiers == null || (Keyboard.Modifiers == modifiers))
            .Where(args => args.Delta > 0)
            .Do(args => args.Handled = handled)
            .SelectUnit();

        /// <summary>
        /// Each left-button press waits for the next release on the element and emits once; the
        /// release position is not checked.
        /// </summary>
        public static IObservable<Unit> MouseLeftButtonClick(this RxUIElementEvents events)
            => events
                .MouseLeftButtonDown
                .SelectMany(_ => events.MouseLeftButtonUp.Take(1))
                .SelectUnit();
    }
}
