/*
 * Applies one set of edits to a group of time entries, all identified by local id, and returns
 * them reloaded with their related data. Everything runs inside a multi-save transaction. First,
 * if the group moves to another workspace, the selected tags are matched or created by name there
 * and their ids are written back into the DTO. Then every entry is updated from that DTO, given
 * the new tag set and marked for sync. The tag step must run before the per-entry update, because
 * update reads the rewritten tag ids.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;
using Entities = Weldeza.Storage.EntityFramework.Entities;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using System.Collections.Generic;
    using Shared.Models;
    using Shared.Models.DTO;

    internal sealed class UpdateTimeEntryGroupQuery : DbQuery<IList<TimeEntry>>
    {
        /// <summary>
        /// Called for the new-tag timestamps and each entry's At value.
        /// </summary>
        private readonly CurrentTimeProvider getCurrentTime;
        /// <summary>
        /// Its TagsIds array is overwritten in place when tags are remapped to another workspace.
        /// </summary>
        private readonly UpdateTimeEntryGroupDto timeEntryGroupDto;

        public UpdateTimeEntryGroupQuery(
            DbQueryContext context,
            CurrentTimeProvider getCurrentTime,
            UpdateTimeEntryGroupDto timeEntryGroupDto
        )
            : base(context)
        {
            this.getCurrentTime = getCurrentTime;
            this.timeEntryGroupDto = timeEntryGroupDto;
        }

        protected override IList<TimeEntry> ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // Wraps the tag SaveChanges and the entry changes so they are committed together.
                db.StartMultiSaveTransaction();

                var dbTimeEntries = db.TimeEntries
                    .Include(te => te.Tags)
                    .WhereLocalIdIn(timeEntryGroupDto.Ids)
                    .ToArray();

                // Must precede the updates below, because it can replace the ids in
                // timeEntryGroupDto.TagsIds.
                recreateTagsInAnotherWorkspaceIfNeeded(db, dbTimeEntries);

                dbTimeEntries.ForEach(dbTimeEntry => update(dbTimeEntry, db));

                db.CommitMultiSaveTransaction();

                // Re-queried after the commit so the returned models carry workspace, project,
                // client, task and tag data.
                return db.TimeEntries
                    .Include(te => te.Workspace)
                    .Include(te => te.Project.Workspace)
                    .Include(te => te.Project.Client.Workspace)
                    .Include(te => te.Task)
                    .Include(te => te.Tags)
                    .ThenInclude(tag => tag.Workspace)
                    .WhereLocalIdIn(timeEntryGroupDto.Ids)
                    .ProjectToImmutableList<Entities.TimeEntry, TimeEntry>();
            }
        }

        /// <summary>
        /// Only the first entry's workspace is compared, so the group is treated as sharing one
        /// workspace. First throws if no ids matched.
        /// </summary>
        private void recreateTagsInAnotherWorkspaceIfNeeded(WeldezaDatabase db, Entities.TimeEntry[] dbTimeEntries)
        {
            var areAllTimeEntriesInTheNewWorkspace = dbTimeEntries.First().WorkspaceId == timeEntryGroupDto.WorkspaceId;
            if (areAllTimeEntriesInTheNewWorkspace) return;

            var now = getCurrentTime();
            var workspaceId = timeEntryGroupDto.WorkspaceId;
            var tagNames = db.Tags
                .WhereLocalIdIn(timeEntryGroupDto.TagsIds)
                .Select(t => t.Name)
                .ToArray();
            // The lowercased names let the database filters below match tags by name without
            // regard to case.
            var tagNamesLowercase = tagNames.Select(name => name.ToLower()).ToArray();

            var existingTagsInTheNewWorkspace = db.Tags
                .Include(t => t.Workspace)
                .Where(t => t.WorkspaceId == workspaceId)
                .Where(t => tagNamesLowercase.Contains(t.Name.ToLower()))
                .ToList();

            // Example: the old tags are "Work" and "urgent", and the new workspace already has
            // "work". The missing list is then ["urgent"], and only that tag is created.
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

            // Saved here so the newly added tags have ids for the query that follows.
            db.SaveChanges();

            var tagsIdsInNewWorkspaceAfterCreatingNewOnes = db.Tags
                .Where(t => t.WorkspaceId == workspaceId)
                .Where(t => tagNamesLowercase.Contains(t.Name.ToLower()))
                .Select(t => t.Id)
                .ToArray();

            // The remap only proceeds when one tag is found in the new workspace for each selected
            // name. In the example above, that is 2 ids for 2 names.
            if (tagsIdsInNewWorkspaceAfterCreatingNewOnes.Length != tagNamesLowercase.Length)
                throw new System.InvalidOperationException("Tags mapping from the old workspace to the new workspace failed");

            // Overwrites the DTO's tag ids from index 0, so update() assigns the new workspace's
            // tags.
            tagsIdsInNewWorkspaceAfterCreatingNewOnes.CopyTo(timeEntryGroupDto.TagsIds, 0);
        }

        private void update(Entities.TimeEntry dbTimeEntry, WeldezaDatabase db)
        {
            // Runs before UpdateFrom, so it still sees the entry's pre-update values.
            dbTimeEntry.Backup();

            dbTimeEntry.UpdateFrom(timeEntryGroupDto);

            // Replaces the whole tag collection with the tags whose ids are in the DTO.
            dbTimeEntry.Tags = db.Tags
                .Where(tag => timeEntryGroupDto.TagsIds.Contains(tag.Id))
                .ToList();

            // Each entry is stamped and flagged for sync, so the change is picked up later.
            dbTimeEntry.At = getCurrentTime();
            dbTimeEntry.SyncStatus = SyncStatus.SyncNeeded;
        }
    }
}
