using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// Hands each WM_HOTKEY message of the main window to the hotkey registered under its id.
    /// Initialize runs once the main window has its handle; hotkeys wait for that.
    /// </summary>
    internal static class GlobalHotkeyHandler
    {
        private static readonly Subject<int> hotKeyPressed = new();
        private static readonly ReplaySubject<Unit> initialized = new(1);
        private static IDisposable subscription;

        public static IObservable<Unit> Initialized => initialized.AsObservable();

        public static void Initialize()
        {
            if (subscription != null)
                return;

            subscription = WindowMessages.On(WindowMessageType.Hotkey)
                .Where(message => message.Parameter.HasValue)
                .Subscribe(message =>
                {
                    message.Handle();
                    hotKeyPressed.OnNext(message.Parameter.Value);
                });
            initialized.OnNext(Unit.Default);
        }

        public static IObservable<Unit> Listen(int id)
            => hotKeyPressed.Where(pressedId => pressedId == id).SelectUnit();
    }
}
