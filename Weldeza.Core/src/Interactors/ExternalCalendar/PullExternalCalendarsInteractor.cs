/*
 * Downloads external calendar integrations, calendars and events from the API and replaces the
 * local copy with them. This happens only when calendar events are enabled in preferences. A pull
 * is throttled to once every five minutes unless forced. The last pull time lives in shared
 * interactor state, so the throttle spans instances. Errors are not thrown: they are tracked and
 * reported through the error handling service as Offline or Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Networking;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services.ExternalCalendar;
using Weldeza.Core.Sync;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Calendar;
using ExternalCalendarPullFailure = Weldeza.Core.Services.ExternalCalendar.ExternalCalendarPullFailure;

namespace Weldeza.Core.Interactors.ExternalCalendar;

internal class PullExternalCalendarsInteractor : InteractorBase<Task>
{
    /// <summary>
    /// Events are requested from 30 days before now to 30 days after now, a 60-day window centred
    /// on the pull time.
    /// </summary>
    private static readonly TimeSpan eventPullRange = TimeSpan.FromDays(30);
    private static readonly TimeSpan minIntervalBetweenPull = TimeSpan.FromMinutes(5);

    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly IWeldezaApi weldezaApi;
    private readonly ITimeService timeService;
    private readonly IExternalCalendarErrorHandlingService errorHandlingService;
    private readonly IAnalyticsService analyticsService;
    /// <summary>
    /// This is shared state, so every instance of this interactor reads and writes the same last
    /// pull time.
    /// </summary>
    private readonly ISharedInteractorState<DateTime> lastPullTime;
    private readonly bool force;

    public PullExternalCalendarsInteractor(
        ILog log,
        IDatabaseQueryFactory databaseQueryFactory,
        IWeldezaApi weldezaApi,
        ITimeService timeService,
        IExternalCalendarErrorHandlingService errorHandlingService,
        IAnalyticsService analyticsService,
        ISharedInteractorState<DateTime> lastPullTime,
        bool force
    ) :
        base(log)
    {
        this.databaseQueryFactory = databaseQueryFactory;
        this.weldezaApi = weldezaApi;
        this.timeService = timeService;
        this.errorHandlingService = errorHandlingService;
        this.analyticsService = analyticsService;
        this.force = force;

        this.lastPullTime = lastPullTime;
        // InitializeIfUnset is used because the state is shared. A new instance must not reset a
        // time already set by an earlier pull. MinValue makes the first pull always pass the
        // interval check.
        lastPullTime.InitializeIfUnset(DateTime.MinValue);
    }

    protected override async Task ExecuteInteractor()
    {
        if (!await shouldExecute()) return;

        // The time is recorded before the network work starts, and it is recorded even if the pull
        // then fails. A failed pull therefore still blocks unforced pulls for five minutes.
        updateLastPullTime();
        await pullExternalCalendars();
    }

    private async Task<bool> shouldExecute()
    {
        var preferences = await databaseQueryFactory.Preferences.Get().Execute();
        // The preference check runs before force is considered, so even a forced pull does nothing
        // while events in the calendar are turned off.
        if (!preferences.ShowEventsInCalendar)
            return false;

        var currentTime = timeService.CurrentDateTime.DateTime;
        var timeSinceLastPull = currentTime - lastPullTime.Value;
        // For example, a pull three minutes after the last one gives a difference of 3 minutes,
        // which is below 5, so it is skipped unless force is true.
        return force || timeSinceLastPull >= minIntervalBetweenPull;
    }

    private void updateLastPullTime()
        => lastPullTime.Value = timeService.CurrentDateTime.DateTime;

    private async Task pullExternalCalendars()
    {
        try
        {
            // Reporting null at the start of each attempt means the reported failure reflects this
            // pull: it stays null on success and is replaced in either catch block.
            errorHandlingService.ReportPullFailure(null);

            var calendars = new List<IExternalCalendar>();
            var events = new List<IExternalCalendarEvent>();

            var integrations = await getIntegrations();

            // Without integrations, no calendars or events are fetched. The empty lists are still
            // persisted together with the empty integrations list.
            if (integrations.Any())
            {
                calendars = await getAllCalendars(integrations);
                events = await getEvents();
            }

            await persistExternalCalendars(integrations, calendars, events);
        }
        catch (OfflineException ex)
        {
            analyticsService.Track(new OfflineModeDetectedEvent(ex.ToString()));
            errorHandlingService.ReportPullFailure(ExternalCalendarPullFailure.Offline);
        }
        catch (Exception ex)
        {
            analyticsService.Track(ex);
            errorHandlingService.ReportPullFailure(ExternalCalendarPullFailure.Unknown);
        }
    }

    private async Task<List<IExternalCalendarIntegration>> getIntegrations()
    {
        return await weldezaApi.ExternalCalendars.GetIntegrations();
    }

    private async Task<List<IExternalCalendar>> getAllCalendars(IEnumerable<IExternalCalendarIntegration> integrations)
    {
        // UpdateCalendars runs for all integrations at once. WhenAll waits for every one before
        // the single combined calendar list is fetched, so the list reflects all updates.
        var updateCalendarsTasks = integrations.Select(updateCalendars);
        await Task.WhenAll(updateCalendarsTasks);

        var calendars = await getCalendars();
            
        return calendars;
    }

    private Task updateCalendars(IExternalCalendarIntegration integration)
        => weldezaApi.ExternalCalendars.UpdateCalendars(integration.Id);

    private async Task<List<IExternalCalendar>> getCalendars()
    {
        var page = await weldezaApi.ExternalCalendars.GetCalendars();
        // A null page or a null calendar list gives an empty list instead of null.
        return page?.Calendars ?? new List<IExternalCalendar>();
    }

    private async Task<List<IExternalCalendarEvent>> getEvents()
    {
        // UpdateEvents is awaited before the event pages are read.
        await weldezaApi.ExternalCalendars.UpdateEvents();
        // Both window ends are taken from the current time. Each call reads the clock again, so
        // the two reads may differ slightly.
        var startDate = timeService.CurrentDateTime.Add(-eventPullRange);
        var endDate = timeService.CurrentDateTime.Add(eventPullRange);

        var events = new List<IExternalCalendarEvent>();
        string nextPageToken = null;
        // Pages are read until the response has no next-page token. A null, empty or whitespace
        // token ends the loop, as does a null page. Pages with a null event list add nothing but
        // still pass their token on.
        do
        {
            var page = await weldezaApi.ExternalCalendars.GetEvents(startDate, endDate, nextPageToken);
            if (page?.Events != null) events.AddRange(page.Events);
            nextPageToken = page?.NextPageToken;
        } while (!string.IsNullOrWhiteSpace(nextPageToken));

        return events;
    }

    private async Task persistExternalCalendars(
        IEnumerable<IExternalCalendarIntegration> integrations,
        IEnumerable<IExternalCalendar> calendars,
        IEnumerable<IExternalCalendarEvent> events)
    {
        await databaseQueryFactory.ExternalCalendar
            .UpdateExternalCalendars(integrations, calendars, events)
            .Execute();
    }
}
