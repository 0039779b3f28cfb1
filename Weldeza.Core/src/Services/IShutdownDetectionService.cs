/*
 * Emits shutdown events and lets callers hold off shutdown until the time entry is stopped.
 */
using System;
using System.Reactive;

namespace Weldeza.Core.Services
{
    public interface IShutdownDetectionService
    {
        IObservable<Unit> ShutdownEvents { get; }
        void WaitWithShutdownUntilTimeEntryIsStopped();
    }
}
