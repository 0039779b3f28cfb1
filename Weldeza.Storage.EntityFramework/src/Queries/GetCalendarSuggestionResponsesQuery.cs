/*
 * Loads every stored calendar time-entry suggestion response and maps each entity to the shared
 * model, returning them as an immutable list. Each execution creates its own database context,
 * which is disposed when the method returns.
 */
namespace Weldeza.Storage.EntityFramework.Queries
{
    using System.Collections.Immutable;
    using Extensions;
    using Mappings;
    using Shared.Models.TimeEntrySuggestions;

    internal class GetCalendarSuggestionResponsesQuery : DbQuery<ImmutableList<CalendarTimeEntrySuggestionResponse>>
    {
        public GetCalendarSuggestionResponsesQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override ImmutableList<CalendarTimeEntrySuggestionResponse> ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                return db.CalendarTimeEntrySuggestionResponses
                    .ProjectToImmutableList<Entities.TimeEntrySuggestions.CalendarTimeEntrySuggestionResponse, CalendarTimeEntrySuggestionResponse>();
            }
        }
    }
}
