/*
 * Declares interactors that save whether a time entry suggestion was accepted and observe the
 * calendar suggestion responses as immutable lists.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Interactors
{
    public interface ITimeEntrySuggestionsInteractorFactory
    {
        IInteractor<Task> SaveResponse(TimeEntrySuggestion timeEntrySuggestion, bool isAccepted);
        IInteractor<IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>>> ObserveCalendarTimeEntrySuggestionResponses();  
    }
}
