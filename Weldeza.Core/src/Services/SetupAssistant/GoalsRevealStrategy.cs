/*
 * Decides whether the Goals setup item may show. Existing users get true at once. New users get
 * true once three finished time entries exist or any goal does, and that answer is latched.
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

public class GoalsRevealStrategy : ISetupItemRevealStrategy
{
    private const int minimumTimeEntriesToRevealGoals = 3;

    public SetupAssistantItemType ItemType => SetupAssistantItemType.Goals;

    public IObservable<bool> CanReveal { get; }

    public GoalsRevealStrategy(
        IInteractorFactory interactorFactory,
        IObservable<IEnumerable<TimeEntry>> allTimeEntries,
        bool isNewUser)
    {
        if (!isNewUser)
        {
            //Too late, do not reveal anything
            CanReveal = Observable.Return(true);
            return;
        }

        var hasGoals = interactorFactory.Goals.ObserveGoals()
            .Execute()
            .Select(goals => goals.Any());

        var hasEnoughEntries = allTimeEntries
            .Select(entries => entries.Where(te => te.Duration != null))
            .CombineLatest(
                hasGoals,
                (entries, hasGoalsFlag) => entries.Count() >= minimumTimeEntriesToRevealGoals || hasGoalsFlag);

        CanReveal = rememberOnceRevealed(hasEnoughEntries);
    }

    /// <summary>
    /// Same latch as in the favorites strategy: once any input is true, the output stays true and
    /// repeats are suppressed.
    /// </summary>
    private static IObservable<bool> rememberOnceRevealed(IObservable<bool> observable)
        => observable
            .Scan(false, (wasRevealed, current) => wasRevealed || current)
            .DistinctUntilChanged()
            .ShareReplay(bufferSize: 1);
}
