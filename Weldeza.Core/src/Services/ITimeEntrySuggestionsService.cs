/*
 * Like the provider, emits sequences of time entry suggestions, but is also disposable.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services
{
    public interface ITimeEntrySuggestionsService : IDisposable
    {
        IObservable<IEnumerable<TimeEntrySuggestion>> TimeEntrySuggestions { get; }
    }
}
