/*
 * Exposes time entry suggestions as an observable that emits a whole sequence each time.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services
{
    public interface ITimeEntrySuggestionsProvider
    {
        IObservable<IEnumerable<TimeEntrySuggestion>> TimeEntrySuggestions { get; }
    }
}
