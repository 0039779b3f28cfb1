/*
 * Query factory for calendar suggestion responses, which are read as a list and saved one at a
 * time. It also lists shared time entry invitations and resolves one by id as accepted or not.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Storage.Queries;

public interface ITimeEntrySuggestionResponseDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<CalendarTimeEntrySuggestionResponse>>> GetCalendarSuggestionResponses();
    IQuery<Task<Unit>> Save(CalendarTimeEntrySuggestionResponse suggestionResponse);
    IQuery<Task<ImmutableList<SharedTimeEntryInvitation>>> GetSharedTimeEntryInvitations();
    IQuery ResolveSharedTimeEntryInvitation(long invitationId, bool isAccepted);
}
