/*
 * Returns every stored external calendar integration, mapped from database entities to shared
 * models, as an immutable list in no explicit order.
 */
using System.Reactive;
using System.Collections.Immutable;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries.Calendar;

class GetExternalCalendarIntegrationsQuery(DbQueryContext context) : DbQuery<ImmutableList<IExternalCalendarIntegration>>(context)
{
    protected override ImmutableList<IExternalCalendarIntegration> ExecuteQuery()
    {
        // The using statement covers only the return expression, and the list is fully built
        // before the context is disposed.
        using (var db = CreateDbContext())
            return db.ExternalCalendarIntegrations
                .ProjectTo<Entities.Calendar.ExternalCalendarIntegration, Shared.Models.Calendar.ExternalCalendarIntegration>()
                .ToImmutableList<IExternalCalendarIntegration>();
    }
}
