/*
 * Uploads locally recorded timeline events every 15 minutes, starting at a quarter-hour boundary,
 * while the SyncEvents preference is on. The TimelineEventsSince app-data value marks how far
 * uploads got. Each run sends events between that mark and now. The mark advances only after the
 * server answers true. Any failure returns null, which leaves the mark unchanged, so the next tick
 * resends the same range. Disposing the returned subscription stops the uploads.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Networking;
using Weldeza.Networking.Exceptions;

namespace Weldeza.Core.Interactors.TimelineEvents
{
    public class StartPeriodicTimelineEventsUploadInteractor : InteractorBase<IDisposable>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAppDataSource appDataSource;
        private readonly IWeldezaApi weldezaApi;
        private readonly IScheduler scheduler;

        public StartPeriodicTimelineEventsUploadInteractor(
            ILog log,
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IDatabaseQueryFactory databaseQueryFactory,
            IAppDataSource appDataSource,
            IWeldezaApi weldezaApi,
            IScheduler scheduler)
            : base(log)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.databaseQueryFactory = databaseQueryFactory;
            this.appDataSource = appDataSource;
            this.weldezaApi = weldezaApi;
            this.scheduler = scheduler;
        }

        protected override IDisposable ExecuteInteractor()
        {
            // Reduces preference changes to the SyncEvents flag and emits only when it flips.
            var uploadingEnabledObservable = interactorFactory.Preferences.ObserveChanges().Execute()
                .Select(p => p.ActivityTimelineSettings.SyncEvents)
                .DistinctUntilChanged();

            // Ticks are gated by the latest SyncEvents value. Switch means a slow upload still
            // running at the next tick has its result ignored. Only non-null results move the
            // mark.
            var observable = Observable.Timer(scheduler.Now.RoundUpToClosestQuarter(), TimeSpan.FromMinutes(15), scheduler)
                .WhereLatestFrom(uploadingEnabledObservable)
                .Switch(_ => uploadActivities(scheduler.Now).ToObservable())
                .DoIf(newSince => newSince != null, newSince => updateSinceAfterSuccessfulUpload(newSince.Value));

            return observable.Subscribe();
        }

        private async Task<DateTimeOffset?> uploadActivities(DateTimeOffset now)
        {
            // A missing or unreadable mark becomes MinValue, so the first upload covers every
            // stored event up to now.
            var from = appDataSource.Get(AppDataKey.TimelineEventsSince)
                ?.AsNullableDateTimeOffset() ?? DateTimeOffset.MinValue;

            // Nothing can lie in an empty or inverted window, so null skips the upload and keeps
            // the mark.
            if (from >= now) return null;

            var timelineEvents = await databaseQueryFactory.TimelineEvents.Get(from, now).Execute();

            try
            {
                var response = await weldezaApi.TimelineActivity.Post(timelineEvents);
                // The new mark is the latest EndTime among the uploaded events. Example: from
                // 10:00 with events ending 10:02 and 10:11 gives 10:11. No events, or a null list,
                // keeps from.
                var uploadedTo = timelineEvents?.Select(e => e.EndTime).DefaultIfEmpty(from).Max() ?? from;

                // Any response other than true, including false or null, counts as failure and
                // keeps the mark.
                return response == true ? uploadedTo : null;
            }
            catch (OfflineException e)
            {
                // Being offline is reported to analytics and then treated like any other failed
                // upload.
                analyticsService.Track(new OfflineModeDetectedEvent(e.ToString()));
                return null;
            }
            catch (ApiException)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Runs only after a successful upload, so the stored mark never passes events the server
        /// has not accepted.
        /// </summary>
        private void updateSinceAfterSuccessfulUpload(DateTimeOffset since)
        {
            appDataSource.Set(AppData.From(AppDataKey.TimelineEventsSince, since));
        }
    }
}
