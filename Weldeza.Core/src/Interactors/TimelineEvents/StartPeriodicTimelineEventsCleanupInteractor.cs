/*
 * Deletes old timeline events from the local database once a day on the injected scheduler. The
 * returned subscription is the only handle, and disposing it stops the schedule.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using System.Reactive.Threading.Tasks;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimelineEvents
{
    public class StartPeriodicTimelineEventsCleanupInteractor : InteractorBase<IDisposable>
    {
        private static readonly TimeSpan cleanupInterval = TimeSpan.FromDays(1);
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IScheduler scheduler;

        public StartPeriodicTimelineEventsCleanupInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IScheduler scheduler)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.scheduler = scheduler;
        }

        protected override IDisposable ExecuteInteractor()
        {
            // Interval alone would first fire after a full day, so StartImmediately is chained
            // before the deletions. Through Switch, a DeleteOld run still pending at the next tick
            // has its result ignored.
            var observable = Observable.Interval(cleanupInterval, scheduler)
                .StartImmediately()
                .Switch(_ => databaseQueryFactory.TimelineEvents.DeleteOld().Execute().ToObservable());
                
            return observable.Subscribe();
        }
    }
}
