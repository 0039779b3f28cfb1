/*
 * Schedules an immutable list of notifications or unschedules them all. Both operations return
 * observables of Unit.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using Weldeza.Shared;

namespace Weldeza.Core.Services
{
    public interface INotificationService
    {
        IObservable<Unit> Schedule(IImmutableList<Notification> notifications);

        IObservable<Unit> UnscheduleAllNotifications();
    }
}
