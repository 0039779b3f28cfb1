/*
 * Provides a cached, shared stream of the external calendar events stored in the database. Each
 * time the integrations change, signalled by the data change notification service, the events are
 * read again. The shared interactor state passed to the base class holds the cached stream, so it
 * can be reused instead of built again.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using Weldeza.Shared;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors.ExternalCalendar;

internal class ObserveExternalCalendarEventsInteractor : CachedObservableInteractor<ImmutableList<IExternalCalendarEvent>>
{
    private readonly IDataChangeNotificationService notificationService;
    private readonly IDatabaseQueryFactory databaseQueryFactory;

    public ObserveExternalCalendarEventsInteractor(ILog log, ISharedInteractorState<IObservable<ImmutableList<IExternalCalendarEvent>>> state, IDatabaseQueryFactory databaseQueryFactory, IDataChangeNotificationService notificationService)
        : base(log, state)
    {
        this.notificationService = notificationService;
        this.databaseQueryFactory = databaseQueryFactory;
    }

    /// <summary>
    /// The trigger is the integrations notification, not an events notification. StartImmediately
    /// is applied to it before each notification is mapped through Switch to a new database read.
    /// ShareReplay(1) shares the resulting stream with a replay of one value.
    /// </summary>
    protected override IObservable<ImmutableList<IExternalCalendarEvent>> ExecuteCached()
        => notificationService.ExternalCalendarIntegrations.StartImmediately()
            .Switch(_ => getEvents()).ShareReplay(1);

    private IObservable<ImmutableList<IExternalCalendarEvent>> getEvents()
        => databaseQueryFactory.ExternalCalendar.GetExternalCalendarEvents().Execute().ToObservable();
}
