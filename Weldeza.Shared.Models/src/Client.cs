/*
 * Holds an immutable client record inside a workspace, with its local id, optional server id,
 * deletion and archive flags and sync state. The constructor is its only logic: it swaps a blank
 * name for a shared default before checking it, so a client built with no usable name still gets
 * one.
 */
using System;
using static Weldeza.Shared.Ensure;
using static Weldeza.Shared.Resources;

namespace Weldeza.Shared.Models
{
    /// <summary>
    /// WorkspaceId and Workspace are stored side by side as given; nothing checks that they agree.
    /// </summary>
    public class Client : IWorkspaceRelatedEntity
    {
        public long Id { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public string Name { get; }

        public long WorkspaceId { get; }

        public Workspace Workspace { get; }

        public bool IsInaccessible { get; }

        public bool IsArchived { get; }

        public bool IsDeleted { get; }

        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        public Client(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            long workspaceId,
            Workspace workspace,
            bool isInaccessible,
            bool isArchived,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage)
        {
            // Null, empty and whitespace-only names all become the Unnamed resource text. For
            // example, "  " becomes Unnamed while " Acme " is kept with its spaces.
            name = string.IsNullOrWhiteSpace(name) ? Unnamed : name;

            // After the substitution above, this guard fails only if the Unnamed resource text is
            // itself blank.
            Argument.IsNotNullOrWhiteSpaceString(name, nameof(name));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            IsInaccessible = isInaccessible;
            IsArchived = isArchived;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
