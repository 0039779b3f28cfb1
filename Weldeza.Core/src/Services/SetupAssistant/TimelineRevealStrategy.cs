/*
 * Decides whether the timeline setup item may be revealed by watching window title changes and
 * counting distinct other-app titles seen within the last hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class TimelineRevealStrategy : ISetupItemRevealStrategy
    {
        private const int appSwitchesPerHourForTimeline = 3;

        public SetupAssistantItemType ItemType => SetupAssistantItemType.Timeline;

        public IObservable<bool> CanReveal { get; }

        public TimelineRevealStrategy(IObservable<string> appTitleChangeObservable)
        {
            CanReveal = appTitleChangeObservable
                .Where(title => !title.StartsWith(Resources.AppTitle))
                .DistinctUntilChanged()
                .Timestamp()
                .Scan(new List<(DateTimeOffset Timestamp, string Title)>(), (acc, current) =>
                {
                    acc.Add((current.Timestamp, current.Value));
                    // Entries older than an hour are pruned relative to the newest timestamp, so
                    // stale titles stay until the next title arrives.
                    acc.RemoveAll(x => current.Timestamp - x.Timestamp > TimeSpan.FromHours(1));
                    return acc;
                })
                .Select(titles => titles.Select(x => x.Title).Distinct().Count() >= appSwitchesPerHourForTimeline);
        }
    }
}
