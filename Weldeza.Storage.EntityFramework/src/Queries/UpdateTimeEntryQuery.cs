/*
 * Applies a DTO to a single time entry found by local id and returns it reloaded with related
 * data, or null if no entry has that id. It runs in a multi-save transaction with these steps:
 * remap tags by name when the entry changes workspace, apply the DTO fields, then replace the tags
 * and invitees and mark the entry for sync. If the commit fails with a SQLite constraint error,
 * the project is cleared when it no longer exists. An analytics event is recorded and the commit
 * is tried once more.
 */
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Entities = Weldeza.Storage.EntityFramework.Entities;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using Shared.Models;
    using Shared.Models.Analytics;
    using Shared.Models.DTO;

    internal sealed class UpdateTimeEntryQuery : DbQuery<TimeEntry>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly IAnalyticsService analyticsService;
        private readonly UpdateTimeEntryDto timeEntryDto;

        public UpdateTimeEntryQuery(
            DbQueryContext context,
            CurrentTimeProvider getCurrentTime,
            IAnalyticsService analyticsService,
            UpdateTimeEntryDto timeEntryDto
        )
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.analyticsService = analyticsService;
            this.timeEntryDto = timeEntryDto;
        }

        protected override TimeEntry ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                db.StartMultiSaveTransaction();

                // Tags and invitees are loaded so that replacing those collections in update()
                // works on tracked relationships.
                var dbTimeEntry = db.TimeEntries
                    .Include(te => te.Tags)
                    .Include(te => te.Invitees)
                    .WithLocalId(timeEntryDto.Id);

                if (dbTimeEntry == null)
                    return null;

                // Must run before update(), because it can overwrite timeEntryDto.TagsIds with ids
                // from the target workspace.
                recreateTagsInAnotherWorkspaceIfNeeded(db, dbTimeEntry);

                update(dbTimeEntry, db);

                // SQLite error code 19 is a constraint violation. There is only one retry, so a
                // second failure propagates out of the method.
                try
                {
                    db.CommitMultiSaveTransaction();
                }
                catch (DbUpdateException e) when (e.InnerException is SqliteException sqliteException && sqliteException.SqliteErrorCode == 19)
                {
                    trackFailureAndResetProjectIfNeeded(db, dbTimeEntry);
                    db.CommitMultiSaveTransaction();
                }

                // Re-queried after the commit, so the result includes the workspace, project,
                // client, task, tags and invitees.
                return db.TimeEntries
                    .Include(te => te.Workspace)
                    .Include(te => te.Project.Workspace)
                    .Include(te => te.Project.Client.Workspace)
                    .Include(te => te.Task)
                    .Include(te => te.Tags)
                    .Include(te => te.Invitees)
                    .WithLocalId(timeEntryDto.Id)
                    .ProjectTo<TimeEntry>();
            }
        }

        /// <summary>
        /// Nulls ProjectId only when that project row is absent; the event records whether it
        /// existed. If the project does exist, the entry is left unchanged before the retry.
        /// </summary>
        private void trackFailureAndResetProjectIfNeeded(WeldezaDatabase db, Entities.TimeEntry dbTimeEntry)
        {
            var projectExists = db.Projects.Any(p => p.Id == dbTimeEntry.ProjectId);
            if (!projectExists)
                dbTimeEntry.ProjectId = null;

            analyticsService.Track(new UpdateTimeEntryForeignKeyConstraintFailed(projectExists));
        }

        private void recreateTagsInAnotherWorkspaceIfNeeded(WeldezaDatabase db, Entities.TimeEntry dbTimeEntry)
        {
            // Tag remapping happens only when the DTO's workspace differs from the stored one.
            var isMovedToAnotherWorkspace = dbTimeEntry.WorkspaceId != timeEntryDto.WorkspaceId;
            if (!isMovedToAnotherWorkspace) return;

            var now = getCurrentTime();
            var workspaceId = timeEntryDto.WorkspaceId;
            var tagNames = db.Tags
                .WhereLocalIdIn(timeEntryDto.TagsIds)
                .Select(t => t.Name)
                .ToArray();
            var tagNamesLowercase = tagNames.Select(name => name.ToLower()).ToArray();

            var existingTagsInTheNewWorkspace = db.Tags
                .Include(t => t.Workspace)
                .Where(t => t.WorkspaceId == workspaceId)
                .Where(t => tagNamesLowercase.Contains(t.Name.ToLower()))
                .ToList();

            // Comparison ignores case, so a tag named "work" in the target workspace satisfies
            // "Work" and no duplicate is created.
            var missingTagNames = tagNames
                .Except(existingTagsInTheNewWorkspace.Select(t => t.Name), System.StringComparer.OrdinalIgnoreCase)
                .ToList();

            missingTagNames.Select(name => new Entities.Tag
            {
                Name = name,
                WorkspaceId = workspaceId,
                At = now,
                SyncStatus = SyncStatus.SyncNeeded
            }).AddTo(db.Tags);

            // Saves the created tags so the next query can read their ids.
            db.SaveChanges();

            var tagsIdsInNewWorkspaceAfterCreatingNewOnes = db.Tags
                .Where(t => t.WorkspaceId == workspaceId)
                .Where(t => tagNamesLowercase.Contains(t.Name.ToLower()))
                .Select(t => t.Id)
                .ToArray();

            // Requires exactly one tag id in the target workspace for each selected name;
            // otherwise the update stops with an exception.
            if (tagsIdsInNewWorkspaceAfterCreatingNewOnes.Length != tagNamesLowercase.Length)
                throw new System.InvalidOperationException("Tags mapping from the old workspace to the new workspace failed");

            // Writes the new ids into the DTO's array starting at index 0; update() then reads
            // them through updateDto.
            tagsIdsInNewWorkspaceAfterCreatingNewOnes.CopyTo(timeEntryDto.TagsIds, 0);
        }

        private void update(Entities.TimeEntry dbTimeEntry, WeldezaDatabase db)
        {
            // Called before any field changes, so it captures the entry as stored.
            dbTimeEntry.Backup();

            // A negative duration in the DTO means "keep the stored duration". For example,
            // Duration -1 with a stored 3600 applies 3600, while Duration 0 applies 0.
            var updateDto = timeEntryDto with
            {
                Duration = timeEntryDto.Duration < 0 ? dbTimeEntry.Duration : timeEntryDto.Duration
            };

            dbTimeEntry.UpdateFrom(updateDto);

            dbTimeEntry.Tags = db.Tags
                .Where(tag => updateDto.TagsIds.Contains(tag.Id))
                .ToList();

            // Invitees are matched by server id and limited to user accounts present locally.
            dbTimeEntry.Invitees = db.UserAccounts
                .Where(user => updateDto.SharedWithServerUserIds.Contains(user.ServerId))
                .ToList();
            // The full id list is kept as a set, so ids without a local account are still recorded
            // and duplicates collapse.
            dbTimeEntry.SharedWithServerUserIds = timeEntryDto.SharedWithServerUserIds.ToHashSet();

            // The update time and the sync flag are set last, after all field changes.
            dbTimeEntry.At = getCurrentTime();
            dbTimeEntry.SyncStatus = SyncStatus.SyncNeeded;
        }
    }
}
