/*
 * Shared selection logic for exporters. It loads every time entry of the requested workspace,
 * keeps those that satisfy the options, orders them by start day and converts them to export
 * records.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Services.DataManagement
{
    public abstract class DataExportService
    {
        protected IDatabaseQueryFactory DatabaseQueryFactory { get; }

        protected DataExportService(IDatabaseQueryFactory databaseQueryFactory)
        {
            DatabaseQueryFactory = databaseQueryFactory;
        }

        protected async Task<ImmutableList<ExportTimeEntryDto>> GetExportedTimeEntries(ExportOptions options)
        {
            var timeEntries = await DatabaseQueryFactory
                .TimeEntries
                .GetTimeEntriesForWorkspace(options.WorkspaceId)
                .Execute();

            return timeEntries
                .Where(te => satisfiesConstraints(te, options))
                .OrderBy(te => te.Start.Date)
                .Select(ExportTimeEntryDto.FromTimeEntry)
                .ToImmutableList();
        }

        private static bool satisfiesConstraints(TimeEntry timeEntry, ExportOptions options)
        {
            if (!inDateRange(timeEntry, options.DateRange))
                return false;

            // When this flag is set, only entries that are not in sync are exported; the date
            // range check still applies first.
            if (options.IncludeUnsyncedTimeEntriesOnly)
                return timeEntry.SyncStatus != SyncStatus.InSync;

            return true;
        }

        private static bool inDateRange(TimeEntry timeEntry, DateRange dateRange)
        {
            var stopTime = timeEntry.StopTime();
            // An entry without a stop time is never exported.
            if (stopTime == null)
                return false;

            // The whole entry must fall inside the range, inclusive at both ends, so an entry that
            // starts inside the range but stops after its end is left out.
            return timeEntry.Start >= dateRange.Beginning && stopTime <= dateRange.End;
        }
    }
}
