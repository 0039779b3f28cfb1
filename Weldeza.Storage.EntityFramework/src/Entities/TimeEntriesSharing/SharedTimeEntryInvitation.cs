/*
 * Local copy of a time entry that another user shared into a workspace, with the invitation's
 * status and sync bookkeeping. SaveSyncResult overwrites the row from the server model, converting
 * the server ids of the workspace, project, task, tags and invited users into local ones through
 * the sync cache, and then marks the row in sync. PushFailed only records the error and the failed
 * status.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;
using Weldeza.Shared.Models.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Weldeza.Storage.Exceptions;

namespace Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;

internal class SharedTimeEntryInvitation
    : IWorkspaceRelatedEntity,
      IDatabaseSyncable,
      ISyncable<INetworkingSharedTimeEntryInvitation>
{
    [Key]
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public System.DateTimeOffset At { get; set; }
    public long SharedByUserServerId { get; set; }
    public string SharedByUserName { get; set; }
    public string Description { get; set; }
    public Workspace Workspace { get; set; }
    public long WorkspaceId { get; set; }
    public Project Project { get; set; }
    public long? ProjectId { get; set; }
    public Task Task { get; set; }
    public long? TaskId { get; set; }
    public List<Tag> Tags { get; set; } = [];
    public bool IsBillable { get; set; }
    public System.DateTimeOffset Start { get; set; }
    public long? Duration { get; set; }
    public List<UserAccount> Invitees { get; set; }
    /// <summary>
    /// Set together with Invitees from the cache's workspace user lookup in SaveSyncResult.
    /// </summary>
    public bool ReferencesUnknownUsers { get; set; }
    public HashSet<long> InviteesServerIds { get; set; } = [];
    public SharedTimeEntryInvitationStatus Status { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public string LastSyncErrorMessage { get; set; }

    public void PushFailed(string errorMessage)
    {
        SyncStatus = SyncStatus.SyncFailed;
        LastSyncErrorMessage = errorMessage;
    }

    public void SaveSyncResult(INetworkingSharedTimeEntryInvitation entity, SyncTransientEntitiesCache syncCache)
    {
        ServerId = entity.Id;
        // The timestamp is taken from the embedded time entry, not from the invitation itself.
        At = entity.TimeEntry.At;
        SharedByUserServerId = entity.SharedByUserServerId;
        SharedByUserName = entity.SharedByUserName;

        var timeEntry = entity.TimeEntry;
        Description = timeEntry.Description;
        // Unlike the project and task lookups, this one is not wrapped in a try block, so a
        // workspace that can't be resolved stops the save with the exception.
        WorkspaceId = syncCache.GetWorkspaceLocalId(timeEntry.WorkspaceId);

        // A project with no local row is dropped instead of failing the save:
        // LocalEntityMissingDuringSyncException leaves ProjectId null.
        try
        {
            ProjectId = timeEntry.ProjectId is { } projectId
                ? syncCache.GetProjectLocalId(projectId)
                : null;
        }
        catch (LocalEntityMissingDuringSyncException)
        {
            ProjectId = null;
        }

        // Resolved independently of the project, so the task can be kept even when the project was
        // cleared above.
        try
        {
            TaskId = timeEntry.TaskId is { } taskId
                ? syncCache.GetTaskLocalId(taskId)
                : null;
        }
        catch (LocalEntityMissingDuringSyncException)
        {
            TaskId = null;
        }

        var tagIds = timeEntry.TagsIds;
        // Null tag ids from the server become an empty list, so Tags is never left null here.
        Tags = tagIds is not null
            ? syncCache.GetTagsFromServerIds(tagIds)
            : [];

        IsBillable = timeEntry.IsBillable;

        Start = timeEntry.Start;
        Duration = timeEntry.Duration;

        // Invitee server ids are deduplicated into a set, and a missing SharedWith list gives an
        // empty set. The lookup uses the local WorkspaceId resolved above, so this step must stay
        // after that assignment.
        var sharedWith = timeEntry.SharedWith?
            .Select(i => i.UserServerId).ToHashSet() ?? [];
        (ReferencesUnknownUsers, Invitees) = syncCache.GetWorkspaceUsers(WorkspaceId, sharedWith);

        Status = entity.Status;

        // Set only after every field has been copied, so a lookup exception above leaves the
        // previous status untouched.
        SyncStatus = SyncStatus.InSync;
        LastSyncErrorMessage = null;
    }
}
