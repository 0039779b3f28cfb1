/*
 * Emits true once a window title other than the app's own has been seen at least three times on
 * one calendar day. Each title change gets a timestamp and goes into a running list, which is
 * trimmed to the current day and then grouped by title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant;

public class AutotrackerRevealStrategy : ISetupItemRevealStrategy
{
    private const int appOpensPerDayForAutotracker = 3;

    public SetupAssistantItemType ItemType => SetupAssistantItemType.Autotracker;

    public IObservable<bool> CanReveal { get; }

    public AutotrackerRevealStrategy(IObservable<string> appTitleChangeObservable)
    {
        CanReveal = appTitleChangeObservable
            .Where(title => !title.StartsWith(Resources.AppTitle))
            .Timestamp()
            .Scan(new List<(DateTimeOffset time, string title)>(), (acc, current) =>
            {
                acc.Add((current.Timestamp, current.Value));
                // Drops entries dated differently from the newest, so counts never carry past
                // midnight. For example, A and A on Monday followed by A on Tuesday leaves a
                // single A.
                acc.RemoveAll(x => x.time.Date != current.Timestamp.Date);
                return acc;
            })
            .Select(titles =>
            {
                var stretches = titles.GroupBy(x => x.title)
                    .Where(g => g.Count() >= appOpensPerDayForAutotracker)
                    .Select(g => g.Key).ToList();
                return stretches.Any();
            });
    }
}
