/*
 * For every new set of time entries, emits whether any single local calendar day holds at least
 * five of them.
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

public class MobileAppRevealStrategy : ISetupItemRevealStrategy
{
    private const int minimumEntriesForMobileApp = 5;

    public SetupAssistantItemType ItemType => SetupAssistantItemType.MobileApp;

    public IObservable<bool> CanReveal { get; }

    public MobileAppRevealStrategy(IObservable<IEnumerable<TimeEntry>> allTimeEntries)
    {
        CanReveal = allTimeEntries
            .Select(entries =>
            {
                var daysEntriesGroups =
                    entries.GroupBy(te => te.Start.LocalDateTime.Date);
                return daysEntriesGroups.Any(group => group.Count() >= minimumEntriesForMobileApp);
            });
    }
}
