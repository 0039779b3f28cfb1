/*
 * Exposes a ModernWpf ToggleSwitch's Toggled event as a stream of its IsOn value, read as each
 * event fires, so subscribers receive the state after the toggle.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using ModernWpf.Controls;

namespace Weldeza.WPF.Extensions
{
    public static class ToggleSwitchExtensions
    {
        public static IObservable<bool> ToggleStateChanged(this ToggleSwitch control)
        {
            return Observable
                .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => control.Toggled += handler,
                    handler => control.Toggled -= handler)
                .Select(_ => control.IsOn);
        }
    }
}
