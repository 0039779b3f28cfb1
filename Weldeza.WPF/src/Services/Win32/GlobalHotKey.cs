/*
 * Registers a system-wide key combination against the window handle stored by WindowMessages and
 * exposes its presses as an observable. TryRegister takes ids from a static counter and returns
 * null when the system refuses the combination. Events that GlobalHotkeyHandler.Listen yields for
 * the id are forwarded into the instance's subject. Dispose unregisters the key.
 * WindowMessages.Initialize must run first so Handle is set.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

namespace Weldeza.WPF.Services.Win32
{
    internal sealed class GlobalHotKey : IDisposable
    {
        private static int lastHotKeyId;

        private readonly int id;
        private readonly Subject<Unit> hotKeyPressed = new Subject<Unit>();

        public IObservable<Unit> HotKeyPressed { get; }
        
        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr handle, int id);

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr handle, int id, int modifiers, int virtualKey);

        private GlobalHotKey(int id)
        {
            this.id = id;
            HotKeyPressed = hotKeyPressed.AsObservable();

            GlobalHotkeyHandler.Listen(id).Subscribe(hotKeyPressed);
        }

        public void Dispose()
            => UnregisterHotKey(WindowMessages.Handle, id);

        public static GlobalHotKey TryRegister(int virtualKey, int modifiers)
        {
            // The counter is post-incremented, so the first registration uses id 0. It advances
            // even when registration fails.
            int id = lastHotKeyId++;

            if (!RegisterHotKey(WindowMessages.Handle, id, modifiers, virtualKey))
                return null;

            return new GlobalHotKey(id);
        }
    }
}
