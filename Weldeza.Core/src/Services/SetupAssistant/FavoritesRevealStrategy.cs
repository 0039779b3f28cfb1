/*
 * Decides whether the Favorites setup item may show. An existing user gets true at once. For a new
 * user it combines two checks: whether any favorite exists, and whether three finished entries
 * match under the time-ignoring comparer. The result is latched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant;

public class FavoritesRevealStrategy : ISetupItemRevealStrategy
{
    private const int minimumIdenticalTimeEntriesToRevealFavorites = 3;
    
    public SetupAssistantItemType ItemType => SetupAssistantItemType.Favorites;

    public IObservable<bool> CanReveal { get; }

    public FavoritesRevealStrategy(
        IInteractorFactory interactorFactory,
        IObservable<IEnumerable<TimeEntry>> allTimeEntries,
        bool isNewUser)
    {
        // Returning here leaves the favorites and time entry sources unsubscribed, and CanReveal
        // emits a single true.
        if (!isNewUser)
        {
            //Too late, do not reveal anything
            CanReveal = Observable.Return(true);
            return;
        }

        var hasFavorites = interactorFactory.Favorites.ObserveFavorites()
            .Execute()
            .Select(favorites => favorites.Any());

        var hasMatchingTimeEntries = allTimeEntries
            .Select(entries => 
                entries
                    .Where(te => te.Duration != null)
                    .GroupBy(te => te, Shared.Models.EqualityComparers.TimeEntryWithoutTimeComponentsEqualityComparer.Instance)
                    .Any(group => group.Count() >= minimumIdenticalTimeEntriesToRevealFavorites)
            );

        // CombineLatest emits nothing until both sources have produced a value. After that it
        // re-evaluates on each change from either one.
        var revealFlag = hasMatchingTimeEntries.CombineLatest(
                         hasFavorites, 
                        (hasMatches, hasFavoritesFlag) => hasMatches || hasFavoritesFlag);
        CanReveal = rememberOnceRevealed(revealFlag);
    }

    /// <summary>
    /// Scan turns false, true, false into false, true, true, and DistinctUntilChanged reduces that
    /// to false, true. So at most one change is ever emitted.
    /// </summary>
    private static IObservable<bool> rememberOnceRevealed(IObservable<bool> observable)
        => observable
            .Scan(false, (wasRevealed, current) => wasRevealed || current)
            .DistinctUntilChanged()
            .ShareReplay(bufferSize: 1);
}
