/*
 * Exposes an observable of IdleNotificationMessage values named IdleDetected.
 */
using System;

namespace Weldeza.Core.Services
{
    public interface IIdleNotificationService
    {
        IObservable<IdleNotificationMessage> IdleDetected { get; }
    }
}
