/*
 * Declares the interactors that change and observe time entries. They create entries from the app
 * or the command line, update one entry or a group, apply a context, stop, continue, delete and
 * split entries, and observe the running or visible ones. Each returns an IInteractor around a
 * Task or observable. RegisterShouldContinueWithoutArchivedProjectDialog instead takes a dialog
 * callback returning an observable of nullable bool.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Interfaces;

namespace Weldeza.Core.Interactors
{
    public interface ITimeEntriesInteractorFactory
    {
        IInteractor<Task<TimeEntry>> Create(
            CreateTimeEntryDto timeEntryDto,
            TimeEntryStartOrigin origin,
            bool skipDefaultProjectCheck = false);

        /// <summary>
        /// Defaults the origin to CommandLine, so callers pass one only when the entry comes from
        /// elsewhere.
        /// </summary>
        IInteractor<Task<TimeEntry>> CreateFromCli(
            CreateCliTimeEntryDto timeEntryDto,
            TimeEntryStartOrigin origin = TimeEntryStartOrigin.CommandLine,
            bool skipDefaultProjectCheck = false);

        /// <summary>
        /// forceSync is true unless the caller passes false.
        /// </summary>
        IInteractor<Task<TimeEntry>> Update(
            UpdateTimeEntryDto timeEntryDto,
            TimeEntryChangeOrigin origin,
            TimeEntryChangeElement element,
            TimeEntryMode mode,
            bool forceSync = true);
            
        IInteractor<Task<IList<TimeEntry>>> UpdateGroup(
            UpdateTimeEntryGroupDto timeEntryGroupDto,
            TimeEntryChangeOrigin origin,
            TimeEntryChangeElement element);

        IInteractor<Task<TimeEntry>> ApplyContext(
            long? timeEntryId,
            ITimeEntryContext timeEntryContext);

        IInteractor<Task<TimeEntry>> StopRunningTimeEntry(TimeEntryStopOrigin origin, bool includeContext = false);

        IInteractor<Task<TimeEntry>> Continue(
            long? timeEntryId,
            ContinueTimeEntryMode continueMode);

        IInteractor<Task<TimeEntry>> ContinuePomodoro(ContinuePomodoroTimeEntryDto timeEntryDto);

        IInteractor<IObservable<IEnumerable<TimeEntry>>> ObserveAllTimeEntriesVisibleToUser(bool includeContext = false);

        /// <summary>
        /// Deletes by an array of ids, read as local ids unless idType says otherwise. The duration
        /// is optional and null by default.
        /// </summary>
        IInteractor<Task> Delete(long[] ids,
            TimeEntryDeleteOrigin origin,
            long? duration = null,
            EntityIdType idType = EntityIdType.Local);

        IInteractor<Task> Split(SplitTimeEntryDto splitDto);

        IInteractor<IObservable<TimeEntry>> ObserveRunningTimeEntry(bool includeContext = false);

        IInteractor<Task<IEnumerable<TimeEntry>>> GenerateDummy();

        void RegisterShouldContinueWithoutArchivedProjectDialog(Func<IObservable<bool?>> dialog);
    }
}
