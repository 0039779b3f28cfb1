/*
 * Merges the suggestion streams of every provider into one stream ordered by start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services;

public class TimeEntrySuggestionsService : ITimeEntrySuggestionsService
{
    public IObservable<IEnumerable<TimeEntrySuggestion>> TimeEntrySuggestions { get; }

    private readonly CompositeDisposable disposable = new CompositeDisposable();

    public TimeEntrySuggestionsService(params ITimeEntrySuggestionsProvider[] providers)
    {
        var suggestions = providers.Select(provider => provider.TimeEntrySuggestions).ToArray();

        // CombineLatest emits only after each provider has emitted at least once, then on every
        // later emission flattens the latest lists and sorts them by Start.
        TimeEntrySuggestions = suggestions.CombineLatest()
            .Select(suggestions => suggestions.SelectMany(entries => entries))
            .Select(suggestions => suggestions.OrderBy(e => e.Start));
    }

    public void Dispose()
    {
        disposable.Dispose();
    }
}
