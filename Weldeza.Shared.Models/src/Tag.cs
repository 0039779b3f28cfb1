/*
 * Represents a workspace tag as an immutable record with server identity, deletion markers and
 * sync state; the constructor replaces a blank name with a fallback before its guard.
 */
using System;
using Weldeza.Shared;

using static Weldeza.Shared.Ensure.Argument;

namespace Weldeza.Shared.Models
{
    public class Tag : IWorkspaceRelatedEntity
    {
        public long Id { get; }
        public long? ServerId { get; }
        public DateTimeOffset At { get; }
        public string Name { get; }
        public long WorkspaceId { get; }
        public Workspace Workspace { get; }
        public bool IsDeleted { get; }
        public DateTimeOffset? ServerDeletedAt { get; }
        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }

        public Tag(long id, long? serverId, DateTimeOffset at, string name, long workspaceId, Workspace workspace, bool isDeleted, DateTimeOffset? serverDeletedAt, SyncStatus syncStatus, string lastSyncErrorMessage)
        {
            // A null or whitespace name becomes Resources.Unnamed, so the guard that follows
            // checks the substitute, not the caller's input.
            name = string.IsNullOrWhiteSpace(name) ? Resources.Unnamed : name;
            IsNotNullOrWhiteSpaceString(name, nameof(name));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
