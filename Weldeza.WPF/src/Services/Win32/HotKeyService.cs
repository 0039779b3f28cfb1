using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Services.Win32
{
    /// <summary>
    /// System-wide hotkeys through RegisterHotKey on the main window. A hotkey Windows refuses
    /// (taken by another app) never fires; unregistering ends every hotkey's observable.
    /// </summary>
    public sealed class HotKeyService : IHotKeyService
    {
        private readonly List<GlobalHotKey> registered = new();
        private readonly Subject<Unit> unregistered = new();

        public IObservable<Unit> RegisterHotKey(HotKey hotKey)
            => GlobalHotkeyHandler.Initialized
                .Take(1)
                .ObserveOnMainThread()
                .SelectMany(_ =>
                {
                    // Win32 modifier flags (Alt 1, Control 2, Shift 4, Windows 8) match WPF's ModifierKeys.
                    var globalHotKey = GlobalHotKey.TryRegister(
                        KeyInterop.VirtualKeyFromKey(hotKey.Key.ToKey()),
                        (int)hotKey.Modifiers);
                    if (globalHotKey == null)
                        return Observable.Empty<Unit>();

                    registered.Add(globalHotKey);
                    return globalHotKey.HotKeyPressed;
                })
                .TakeUntil(unregistered);

        public void UnregisterAllHotKeys()
        {
            unregistered.OnNext(Unit.Default);
            registered.ForEach(hotKey => hotKey.Dispose());
            registered.Clear();
        }
    }
}
