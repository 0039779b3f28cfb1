/*
 * Turns every message reaching one WPF window into a WindowEvent published on a static stream.
 * Initialize stores the window's native handle and installs a hook. For each message, the hook
 * builds an event, publishes it synchronously, and marks the message handled if any subscriber
 * called Handle during publication. Helper methods filter events by message type or recognise
 * mouse-button presses. Initialize needs a window whose native handle already exists, because the
 * hook source is looked up from that handle.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Interop;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Services
{
    internal class WindowEvent
    {
        /// <summary>
        /// Set by a subscriber during publication. onMessage reads it immediately afterwards to
        /// tell WPF the message was consumed.
        /// </summary>
        public bool Handled { get; private set; }

        public WindowMessageType Type { get; }

        /// <summary>
        /// The message's wParam as an int, or null when the value does not fit in 32 bits.
        /// </summary>
        public int? Parameter { get; }

        public WindowEvent(WindowMessageType type, int? parameter = null)
        {
            Type = type;
            Parameter = parameter;
        }

        public void Handle()
        {
            Handled = true;
        }
    }

    internal static class WindowMessages
    {
        private static readonly Subject<WindowEvent> messageReceived = new Subject<WindowEvent>();

        public static IObservable<WindowEvent> MessageReceived { get; } = messageReceived.AsObservable();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// An event passes if its type matches any of the given types. With no types given, nothing
        /// passes.
        /// </summary>
        public static IObservable<WindowEvent> On(params WindowMessageType[] messageTypes)
            => MessageReceived.Where(evt => messageTypes.Contains(evt.Type));

        public static IntPtr Handle { get; private set; }

        public static void Initialize(Window window)
        {
            Handle = new WindowInteropHelper(window).Handle;
            HwndSource.FromHwnd(Handle).AddHook(onMessage);

            IsInitialized = true;
        }

        public static bool IsButtonClick(this WindowEvent @event)
         => @event.Type switch
         {
             WindowMessageType.LeftMouseButtonDown => true,
             WindowMessageType.RightMouseButtonDown => true,
             _ => false
         };

        public static bool IsButtonClickOutsideClientArea(this WindowEvent @event)
         => @event.Type switch
         {
             WindowMessageType.NonClientAreaLeftMouseButtonDown => true,
             WindowMessageType.NonClientAreaRightMouseButtonDown => true,
             _ => false
         };

        public static IObservable<Unit> OnMainWindowCloseRequested()
            => On(WindowMessageType.SystemCommand).Where(windowEvent => windowEvent.Parameter == 0xF060).SelectUnit();

        private static IntPtr onMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var parameter = getParameter(wParam);

            var evt = new WindowEvent((WindowMessageType)msg, parameter);

            messageReceived.OnNext(evt);

            if (evt.Handled)
                handled = true;

            // Zero is returned in every case. Only the handled flag tells WPF that the message was
            // consumed.
            return IntPtr.Zero;
        }

        private static int? getParameter(IntPtr wParam)
        {
            try
            {
                // In a 64-bit process, ToInt32 throws OverflowException for values outside the int
                // range, and that case becomes null here.
                return wParam.ToInt32();
            }
            catch
            {
                return null;
            }
        }
    }
}
