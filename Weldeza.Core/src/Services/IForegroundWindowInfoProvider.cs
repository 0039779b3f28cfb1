/*
 * Reads the current foreground window's info on demand and emits it when the window changes.
 */
using System;

namespace Weldeza.Core.Services
{
    public interface IForegroundWindowInfoProvider
    {
        WindowInfo GetForegroundWindowInfo();

        IObservable<WindowInfo> ForegroundWindowChanged { get; }
    }
}
