/*
 * Declares interactors that expose reminder times and idle notification messages as observable
 * streams.
 */
using System;
using Weldeza.Core.Services;

namespace Weldeza.Core.Interactors
{
    public interface IRemindersInteractorFactory
    {
        IInteractor<IObservable<DateTimeOffset>> ObserveReminders();
        IInteractor<IObservable<IdleNotificationMessage>> ObserveIdleNotifications();
    }
}
