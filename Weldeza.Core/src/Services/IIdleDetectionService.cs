/*
 * Disposable source of idle time, emitted as a count of seconds.
 */
using System;

namespace Weldeza.Core.Services
{
    public interface IIdleDetectionService : IDisposable
    {
        IObservable<long> IdleSeconds { get; }
    }
}
