/*
 * Decides whether the tags setup item may be revealed by looking for descriptions that contain
 * separator characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class TagsRevealStrategy : ISetupItemRevealStrategy
    {
        private static readonly char[] tagSeparators = [':', '-', '/', '|'];

        public SetupAssistantItemType ItemType => SetupAssistantItemType.Tags;

        public IObservable<bool> CanReveal { get; }

        public TagsRevealStrategy(IObservable<IEnumerable<Shared.Models.TimeEntry>> allTimeEntries)
        {
            // One matching entry is enough, for example a description like "Client: call". Null,
            // empty, or whitespace-only descriptions are skipped before the separator check.
            CanReveal = allTimeEntries.Select(entries =>
                entries.Any(te =>
                    !string.IsNullOrWhiteSpace(te.Description) &&
                    tagSeparators.Any(sep => te.Description.Contains(sep))));
        }
    }
}
