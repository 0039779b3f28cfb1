/*
 * Represents a task inside a project and workspace as an immutable record, with server identity,
 * deletion markers, an inaccessibility flag and sync state. Only the name is normalised and
 * guarded; every other argument is stored unchanged.
 */
using System;
using Weldeza.Shared;

using static Weldeza.Shared.Ensure.Argument;

namespace Weldeza.Shared.Models
{
    public class Task : IWorkspaceRelatedEntity
    {
        public long Id { get; }
        public long? ServerId { get; }
        public DateTimeOffset At { get; }
        public string Name { get; }
        public long WorkspaceId { get; }
        public Workspace Workspace { get; }
        /// <summary>
        /// Unlike the nullable task link on TimeEntry, ProjectId is a non-nullable long here, while
        /// the Project object itself may still be null.
        /// </summary>
        public long ProjectId { get; }
        public Project Project { get; }
        public bool IsInaccessible { get; }
        public bool IsDeleted { get; }
        public DateTimeOffset? ServerDeletedAt { get; }
        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }

        public Task(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            long workspaceId,
            Workspace workspace,
            long projectId,
            Project project,
            bool isInaccessible,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage)
        {
            // A blank or null name is swapped for Resources.Unnamed first, so the guard on the
            // next line checks the substituted value.
            name = string.IsNullOrWhiteSpace(name) ? Resources.Unnamed : name;
            IsNotNullOrWhiteSpaceString(name, nameof(name));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            ProjectId = projectId;
            Project = project;
            IsInaccessible = isInaccessible;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
