/*
 * Query factory for external calendar data. Integrations and events are read separately, but one
 * update call writes integrations, calendars and events together.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Calendar;

namespace Weldeza.Storage.Queries;

public interface IExternalCalendarDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<IExternalCalendarIntegration>>> GetExternalCalendarIntegrations();
    IQuery<Task<ImmutableList<IExternalCalendarEvent>>> GetExternalCalendarEvents();
    IQuery<Task<Unit>> UpdateExternalCalendars(IEnumerable<IExternalCalendarIntegration> integrations, IEnumerable<IExternalCalendar> calendars,
        IEnumerable<IExternalCalendarEvent> events);
}
