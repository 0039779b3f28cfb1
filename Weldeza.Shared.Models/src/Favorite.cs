/*
 * Holds a saved favorite: a description with billable and public flags, a workspace, an optional
 * project and task, tags, and sync and deletion state. The ids and the loaded objects they point
 * to are stored side by side, exactly as passed. Only the description is normalized; every other
 * argument is kept as given. Permissions is the one property that stays writable after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Weldeza.Shared.Models
{
    public class Favorite : IWorkspaceRelatedEntity
    {
        public long Id { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public string Description { get; }

        public bool IsBillable { get; }

        public bool IsPublic { get; }

        public long WorkspaceId { get; }

        public Workspace Workspace { get; }

        public long? ProjectId { get; }

        /// <summary>
        /// Project may be null even when ProjectId has a value; the constructor stores both as
        /// passed. Task and TaskId behave the same way.
        /// </summary>
        public Project Project { get; }

        public long? TaskId { get; }

        public Task Task { get; }

        /// <summary>
        /// TagsIds and Tags are kept as two separate lists, with no check that they hold the same
        /// tags or come in the same order.
        /// </summary>
        public ImmutableList<long> TagsIds { get; }

        public ImmutableList<Tag> Tags { get; }

        public bool IsDeleted { get; }

        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        public bool IsInaccessible { get; }

        /// <summary>
        /// The empty set in the initializer is replaced by the constructor argument, so a null
        /// argument leaves Permissions null. The set is stored by reference, so changes the caller
        /// makes to it later show up here.
        /// </summary>
        public HashSet<FavoritePermission> Permissions { get; set; } = new HashSet<FavoritePermission>();

        public Favorite(long id,
            long? serverId,
            DateTimeOffset at,
            string description,
            bool isBillable,
            bool isPublic,
            long workspaceId,
            Workspace workspace,
            long? projectId,
            Project project,
            long? taskId,
            Task task,
            ImmutableList<long> tagsIds,
            ImmutableList<Tag> tags,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage,
            HashSet<FavoritePermission> permissions)
        {

            Id = id;
            ServerId = serverId;
            At = at;
            // A null description becomes an empty string, so readers of Description need no null
            // check.
            Description = description ?? "";
            IsBillable = isBillable;
            IsPublic = isPublic;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            ProjectId = projectId;
            Project = project;
            TaskId = taskId;
            Task = task;
            TagsIds = tagsIds;
            Tags = tags;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
            Permissions = permissions;
        }
    }
}
