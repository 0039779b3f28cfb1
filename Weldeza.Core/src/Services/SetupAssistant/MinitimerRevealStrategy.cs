/*
 * Emits true whenever the app's own title has been shown at least three times within the last
 * hour. It keeps a sliding list of timestamps that is trimmed on each new one.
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

public class MinitimerRevealStrategy : ISetupItemRevealStrategy
{
    private const int appOpensPerHourForMinitimer = 3;

    public SetupAssistantItemType ItemType => SetupAssistantItemType.Minitimer;

    public IObservable<bool> CanReveal { get; }

    public MinitimerRevealStrategy(IObservable<string> appTitleChangeObservable)
    {
        CanReveal = appTitleChangeObservable
            .Where(title => title.StartsWith(Resources.AppTitle))
            .Timestamp()
            .Scan(new List<DateTimeOffset>(), (acc, current) =>
            {
                acc.Add(current.Timestamp);
                // An entry exactly one hour old is kept. With opens at 10:00, 10:50 and 11:10, the
                // first is dropped, and the count of 2 yields false.
                acc.RemoveAll(t => current.Timestamp - t > TimeSpan.FromHours(1));
                return acc;
            })
            .Select(timestamps => timestamps.Count >= appOpensPerHourForMinitimer);
    }
}
