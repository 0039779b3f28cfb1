/*
 * Registers a hot key as an observable of Unit and unregisters every hot key at once.
 */
using System;
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Services
{
    public interface IHotKeyService
    {
        IObservable<Unit> RegisterHotKey(HotKey hotKey);

        void UnregisterAllHotKeys();
    }
}
