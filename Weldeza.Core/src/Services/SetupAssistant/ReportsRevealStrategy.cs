/*
 * Decides whether the reports setup item may be revealed, based on the variety of projects or tags
 * across all time entries. Each new list is re-evaluated in full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class ReportsRevealStrategy : ISetupItemRevealStrategy
    {
        private const int minimumDistinctProjectsOrTags = 2;

        public SetupAssistantItemType ItemType => SetupAssistantItemType.Reports;

        public IObservable<bool> CanReveal { get; }

        public ReportsRevealStrategy(IObservable<IEnumerable<Shared.Models.TimeEntry>> allTimeEntries)
        {
            CanReveal = allTimeEntries.Select(entries =>
            {
                // Entries without a project are dropped before counting distinct project ids.
                var distinctProjects = entries
                    .Select(te => te.ProjectId)
                    .Where(id => id.HasValue)
                    .Distinct()
                    .Count();

                // A null tag list counts as empty, so entries without tags add nothing.
                var distinctTags = entries
                    .SelectMany(te => te.TagsIds ?? [])
                    .Distinct()
                    .Count();

                // The two counts are checked separately. Projects 1 and 2 give true, but one
                // project plus one tag gives false, because neither count reaches two.
                return distinctProjects >= minimumDistinctProjectsOrTags
                    || distinctTags >= minimumDistinctProjectsOrTags;
            });
        }
    }
}
