/*
 * Splits one time entry into two at a given offset from its start. The original is first updated
 * to keep only the first part. A new entry is then created through the interactor factory,
 * starting where the first part ends and copying the original's workspace, description,
 * billability, project, task, tags and sharing. The update is awaited before the create begins,
 * and the split event is tracked only after both have finished.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    public class SplitTimeEntryInteractor : InteractorBase<Task>
    {
        private readonly ITimeEntriesInteractorFactory timeEntriesInteractorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly SplitTimeEntryDto splitDto;

        public SplitTimeEntryInteractor(
            ILog log,
            ITimeEntriesInteractorFactory timeEntriesInteractorFactory,
            IAnalyticsService analyticsService,
            SplitTimeEntryDto splitDto)
            : base(log)
        {
            this.timeEntriesInteractorFactory = timeEntriesInteractorFactory;
            this.analyticsService = analyticsService;
            this.splitDto = splitDto;
        }

        protected override async Task ExecuteInteractor()
        {
            var timeEntry = splitDto.TimeEntry;
            var firstPartDuration = splitDto.FirstPartDuration;

            var firstPartTimeEntry = timeEntry.ToUpdateTimeEntryDtoWithDuration(firstPartDuration);
            // The mode reported with the duration update follows the original entry's running
            // state.
            var mode = timeEntry.IsRunning
               ? TimeEntryMode.Running
               : TimeEntryMode.Stopped;

            await timeEntriesInteractorFactory.Update(
                    firstPartTimeEntry, TimeEntryChangeOrigin.SplitView, TimeEntryChangeElement.Duration, mode, false)
                .Execute();

            // A running entry gives the second part no duration, so the second part is the one
            // left running. A stopped one gets the remainder: a 3600-second entry split at 20
            // minutes leaves a 40-minute second part.
            TimeSpan? secondPartDuration = timeEntry.IsRunning
                ? null
                : TimeSpan.FromSeconds(timeEntry.Duration.Value) - firstPartDuration;

            // The second part starts exactly where the first ends, so a 09:00 start split at 20
            // minutes gives 09:20.
            var secondPartStartTime = timeEntry.Start + firstPartDuration;

            var secondPartTimeEntry = CreateTimeEntryDto.From(
                timeEntry.WorkspaceId,
                timeEntry.Description,
                secondPartStartTime,
                timeEntry.IsBillable,
                timeEntry.ProjectId,
                timeEntry.TaskId,
                timeEntry.TagsIds,
                timeEntry.SharedWithServerUserIds,
                secondPartDuration);

            await timeEntriesInteractorFactory.Create(
                    secondPartTimeEntry, TimeEntryStartOrigin.SplitView, true)
                .Execute();

            // If either write throws, execution never reaches this line and no split event is
            // recorded.
            analyticsService.Track(new SplitTimeEntryEvent(splitDto.Origin));
        }
    }
}
