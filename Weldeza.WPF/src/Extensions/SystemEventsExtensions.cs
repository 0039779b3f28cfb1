/*
 * Turns static SystemEvents notifications and an Application's SessionEnding event into Rx
 * observables, either passing the event arguments through or reducing them to Unit after an
 * optional filter. Each subscription attaches its own handler to the event, and disposing that
 * subscription detaches it, so a handler stays registered only while someone is subscribed.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Win32;
using Weldeza.Shared.Extensions;
using static Microsoft.Win32.SystemEvents;

namespace Weldeza.WPF.Extensions
{
    static class SystemEventsExtensions
    {
        public static IObservable<SessionSwitchEventArgs> ObserveSessionSwitch()
            => Observable
                .FromEventPattern<SessionSwitchEventHandler, SessionSwitchEventArgs>(
                    handler => SessionSwitch += handler,
                    handler => SessionSwitch -= handler)
                .Select(e => e.EventArgs);

        public static IObservable<Unit> ObserveDisplaySettingsChanged()
            => Observable
                .FromEventPattern<EventHandler, EventArgs>(
                    handler => DisplaySettingsChanged += handler,
                    handler => DisplaySettingsChanged -= handler)
                .SelectUnit();

        public static IObservable<PowerModeChangedEventArgs> ObservePowerModeChanged()
            => Observable
                .FromEventPattern<PowerModeChangedEventHandler, PowerModeChangedEventArgs>(
                    handler => PowerModeChanged += handler,
                    handler => PowerModeChanged -= handler)
                .Select(e => e.EventArgs);

        /// <summary>
        /// Emits only when the event's mode appears in the given list. Called with no modes, the
        /// list is empty, Contains never matches and nothing is emitted. Example:
        /// ObservePowerModeChanged(PowerModes.Resume) ignores Suspend and StatusChange.
        /// </summary>
        public static IObservable<Unit> ObservePowerModeChanged(params PowerModes[] mode)
            => Observable
                .FromEventPattern<PowerModeChangedEventHandler, PowerModeChangedEventArgs>(
                    handler => PowerModeChanged += handler,
                    handler => PowerModeChanged -= handler)
                .Where(e => mode.Contains(e.EventArgs.Mode))
                .SelectUnit();

        /// <summary>
        /// Lets every SessionEnding event through when args.None() holds, and otherwise only those
        /// whose ReasonSessionEnding is listed, such as Logoff or Shutdown.
        /// </summary>
        public static IObservable<Unit> ObserveSessionEnding(this Application app, params ReasonSessionEnding[] args)
            => Observable
                .FromEventPattern<SessionEndingCancelEventHandler, SessionEndingCancelEventArgs>(
                    handler => app.SessionEnding += handler,
                    handler => app.SessionEnding -= handler)
                .Where(e => args.None() || args.Contains(e.EventArgs.ReasonSessionEnding))
                .SelectUnit();
    }
}
