/*
 * Interactors for external calendars: an authenticated settings URL, live immutable-list streams
 * of integrations and events, a periodic pull handed back as an IDisposable, and a one-off pull
 * whose force flag defaults to false.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Core.Interactors;

public interface IExternalCalendarInteractorFactory
{
    IInteractor<Task<string>> GetAuthenticatedSettingsUrl();

    IInteractor<IObservable<ImmutableList<IExternalCalendarIntegration>>> ObserveExternalCalendarIntegrations();

    IInteractor<IObservable<ImmutableList<IExternalCalendarEvent>>> ObserveExternalCalendarEvents();

    IInteractor<IDisposable> StartPeriodicPull();

    IInteractor<Task> PullExternalCalendars(bool force = false);
}
