/*
 * Decides whether the tasks setup item may be revealed, based on how many time entries have a
 * project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public class TasksRevealStrategy : ISetupItemRevealStrategy
    {
        private const int minimumEntriesWithProjectForTasks = 3;

        public SetupAssistantItemType ItemType => SetupAssistantItemType.Tasks;

        public IObservable<bool> CanReveal { get; }

        public TasksRevealStrategy(IObservable<IEnumerable<Shared.Models.TimeEntry>> allTimeEntries)
        {
            // The entries need not share a project. Three entries with any project ids give true,
            // and each new list is recounted.
            CanReveal = allTimeEntries
                .Select(entries => entries.Count(te => te.ProjectId.HasValue) >= minimumEntriesWithProjectForTasks);
        }
    }
}
