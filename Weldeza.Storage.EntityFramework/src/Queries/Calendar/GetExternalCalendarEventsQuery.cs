/*
 * Reads every stored external calendar event, earliest start time first, and returns them as an
 * immutable list of shared event models. Each event's calendar and that calendar's integration are
 * included in the query alongside the event.
 */
using System.Linq;
using System.Reactive;
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Calendar;

class GetExternalCalendarEventsQuery(DbQueryContext context) : DbQuery<ImmutableList<IExternalCalendarEvent>>(context)
{
    protected override ImmutableList<IExternalCalendarEvent> ExecuteQuery()
    {
        using (var db = CreateDbContext())
        {
            // ToImmutableList enumerates the query inside the using block, so all rows are read
            // before the database context is disposed.
            return db.ExternalCalendarEvents
                .Include(e => e.Calendar.Integration)
                .OrderBy(e => e.StartTime)
                .ProjectTo<Entities.Calendar.ExternalCalendarEvent, Shared.Models.Calendar.ExternalCalendarEvent>()
                .ToImmutableList<IExternalCalendarEvent>();
        }
    }
}
