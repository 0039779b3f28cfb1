/*
 * Retries stored analytics events on a 15-minute timer running on the background scheduler. On
 * each tick it reads every unsent message from the database and sends them to PostHog in one
 * batch. It then marks them in the database with the outcome, or leaves them untouched when the
 * failure looks transient. The returned IDisposable is the Rx subscription, so disposing it stops
 * the timer and any further flushes.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Shared;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;
using static Weldeza.Shared.Extensions.ObservableExtensions;

namespace Weldeza.Core.Interactors.Analytics;

internal sealed class StartPeriodicPostHogAnalyticsFlushInteractor : InteractorBase<IDisposable>
{
    private static readonly TimeSpan resendInterval = TimeSpan.FromMinutes(15);

    private readonly IPostHogApi postHog;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly ISchedulerProvider schedulerProvider;

    public StartPeriodicPostHogAnalyticsFlushInteractor(
        ILog log, IPostHogApi postHog, IDatabaseQueryFactory databaseQueryFactory, ISchedulerProvider schedulerProvider)
        : base(log)
    {
        Ensure.Argument.IsNotNull(postHog, nameof(postHog));
        Ensure.Argument.IsNotNull(databaseQueryFactory, nameof(databaseQueryFactory));
        Ensure.Argument.IsNotNull(schedulerProvider, nameof(schedulerProvider));

        this.postHog = postHog;
        this.databaseQueryFactory = databaseQueryFactory;
        this.schedulerProvider = schedulerProvider;
    }

    protected override IDisposable ExecuteInteractor()
    {
        // Each tick starts an independent async flush. A slow send is not awaited before the next
        // tick, so flushes can overlap.
        return Observable
            .Interval(resendInterval, schedulerProvider.BackgroundScheduler)
            .StartImmediately()
            .Subscribe(async _ => await sendUnsentEvents());
    }

    private async Task sendUnsentEvents()
    {
        var unsentEvents = await databaseQueryFactory.Analytics.GetUnsentPostHogMessages().Execute();

        // No messages to send, no action needed
        var databaseIdsToUpdate = unsentEvents.Select(msg => msg.DatabaseId).ToArray();
        // With no stored messages there is nothing to send, and the database update is skipped
        // entirely.
        if (databaseIdsToUpdate.None())
            return;

        var isSendingSuccessful = true;
        try
        {
            // The events are sent in the same order as the ids collected above. The later update
            // therefore applies to exactly the rows whose events were in this batch.
            var events = unsentEvents.Select(msg => msg.Event).ToArray();
            await postHog.CaptureEvents(events);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // Sending events failed; keep the local messages as they are and try again later
            return;
        }
        catch
        {
            // Any other failure, such as the API rejecting the batch, still reaches the update
            // below with false. This lets the database record the attempt rather than leaving the
            // rows to be sent again unchanged on the next tick.
            isSendingSuccessful = false;
        }

        // Update database
        await databaseQueryFactory.Analytics
            .UpdateUnsentPostHogMessages(databaseIdsToUpdate, isSendingSuccessful)
            .Execute();
    }
}
