using System;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics
{
    public static class AnalyticsServiceExtensions
    {
        /// <summary>
        /// Follows the signed-in user so that every event tracked afterwards carries the user's
        /// server id, for services that pass the user on to their providers.
        /// </summary>
        public static IDisposable InitializeProperties(this IAnalyticsService analyticsService, IInteractorFactory interactorFactory, ISchedulerProvider schedulerProvider)
        {
            if (analyticsService is not IAnalyticsProvider provider)
                return System.Reactive.Disposables.Disposable.Empty;

            return interactorFactory.User.ObserveChanges().Execute()
                .Select(user => user?.ServerId)
                .DistinctUntilChanged()
                .ObserveOn(schedulerProvider.BackgroundScheduler)
                .Subscribe(serverId =>
                {
                    if (serverId is long id)
                        provider.SetUserId(id);
                    else
                        provider.ResetUserId();
                }, _ => { });
        }
    }
}
