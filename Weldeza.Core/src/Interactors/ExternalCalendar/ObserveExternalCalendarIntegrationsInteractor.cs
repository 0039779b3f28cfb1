/*
 * Provides a cached, shared stream of the external calendar integrations stored in the database.
 * Each time the notification service reports an integration change, the integrations are read
 * again. The shared interactor state given to the base class holds the cached stream between uses.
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

internal class ObserveExternalCalendarIntegrationsInteractor : CachedObservableInteractor<ImmutableList<IExternalCalendarIntegration>>
{
    private readonly IDataChangeNotificationService notificationService;
    private readonly IDatabaseQueryFactory databaseQueryFactory;

    public ObserveExternalCalendarIntegrationsInteractor(ILog log, ISharedInteractorState<IObservable<ImmutableList<IExternalCalendarIntegration>>> state, IDatabaseQueryFactory databaseQueryFactory, IDataChangeNotificationService notificationService)
        : base(log, state)
    {
        this.notificationService = notificationService;
        this.databaseQueryFactory = databaseQueryFactory;
    }

    /// <summary>
    /// StartImmediately is applied to the notification stream. Each notification is mapped through
    /// Switch to a new database read, and ShareReplay(1) shares the result with a replay of one
    /// value.
    /// </summary>
    protected override IObservable<ImmutableList<IExternalCalendarIntegration>> ExecuteCached()
        => notificationService.ExternalCalendarIntegrations.StartImmediately()
            .Switch(_ => getIntegrations()).ShareReplay(1);

    private IObservable<ImmutableList<IExternalCalendarIntegration>> getIntegrations()
        => databaseQueryFactory.ExternalCalendar.GetExternalCalendarIntegrations().Execute().ToObservable();
}
