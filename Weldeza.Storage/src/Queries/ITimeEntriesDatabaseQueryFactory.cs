/*
 * Query factory for the life of a time entry. It creates entries from a DTO or from CLI input,
 * continues, stops the running entry, and updates entries one at a time or as a group. It also
 * reads lists of entries or the running entry.
 */
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Shared.Models.Settings;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface ITimeEntriesDatabaseQueryFactory
    {
        /// <summary>
        /// includeContext defaults to false here, in StopRunningTimeEntry and in
        /// GetRunningTimeEntry.
        /// </summary>
        IQuery<Task<ImmutableList<TimeEntry>>> GetAllVisible(bool includeContext = false);
        IQuery<Task<ImmutableList<TimeEntry>>> GetTimeEntriesForWorkspace(long workspaceLocalId);
        IQuery<Task<TimeEntry>> Create(CreateTimeEntryDto timeEntry, TimeEntryStartOrigin? startOrigin = null);
        /// <summary>
        /// The DefaultProjectSettings argument is named defaultProjectId. As on the other start
        /// paths, startOrigin is optional and defaults to null.
        /// </summary>
        IQuery<Task<TimeEntry>> CreateFromCli(CreateCliTimeEntryDto timeEntry, DefaultProjectSettings defaultProjectId, TimeEntryStartOrigin? startOrigin = null);
        IQuery<Task<TimeEntry>> ApplyTimeEntryContext(long? timeEntryId, ITimeEntryContext timeEntryContext);
        IQuery<Task<TimeEntry>> StopRunningTimeEntry(bool includeContext = false);
        IQuery<Task<TimeEntry>> ContinueTimeEntry(long? timeEntryId, TimeEntryStartOrigin? startOrigin = null);
        IQuery<Task<TimeEntry>> ContinuePomodoroTimeEntry(ContinuePomodoroTimeEntryDto timeEntryDto, TimeEntryStartOrigin? startOrigin = null);
        IQuery<Task<TimeEntry>> GetRunningTimeEntry(bool includeContext = false);
        IQuery<Task<TimeEntry>> Update(UpdateTimeEntryDto timeEntry);
        IQuery<Task<IList<TimeEntry>>> UpdateGroup(UpdateTimeEntryGroupDto timeEntryGroup);
        /// <summary>
        /// Yields a nullable bool, so callers must handle a null result as well as true and false.
        /// </summary>
        IQuery<Task<bool?>> HasActiveProjectOrNoProjectQuery(long? timeEntryId);
    }
}
