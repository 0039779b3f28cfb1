using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Weldeza.Core.Services;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Windows;
using Notification = Weldeza.Core.Services.Notification;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// Shows each scheduled notification as a tray balloon at its time; scheduling again or
    /// unscheduling drops the ones still waiting.
    /// </summary>
    public sealed class NotificationService : INotificationService
    {
        private readonly SerialDisposable scheduled = new();

        public IObservable<Unit> Schedule(IImmutableList<Notification> notifications)
        {
            scheduled.Disposable = new CompositeDisposable(notifications.Select(notification =>
                Observable.Timer(notification.ScheduledTime)
                    .ObserveOnMainThread()
                    .Subscribe(_ => show(notification))));
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> UnscheduleAllNotifications()
        {
            scheduled.Disposable = Disposable.Empty;
            return Observable.Return(Unit.Default);
        }

        private static void show(Notification notification)
        {
            if (Application.Current?.MainWindow is MainWindow mainWindow)
                mainWindow.TaskbarIcon.ShowNativeNotification(notification.Title, notification.Message);
        }
    }
}
