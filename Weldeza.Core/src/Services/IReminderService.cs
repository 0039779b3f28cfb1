/*
 * Disposable source of reminder times, emitted through Trigger.
 */
using System;

namespace Weldeza.Core.Services
{
    public interface IReminderService : IDisposable
    {
        IObservable<DateTimeOffset> Trigger { get; }
    }
}
