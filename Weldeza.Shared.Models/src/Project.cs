/*
 * Represents a project as an immutable record tied to a workspace and, optionally, a client. It
 * carries server identity, deletion markers and whole-object and per-property sync state. The
 * constructor replaces a blank name with a fallback, runs argument guards on the name and color,
 * then stores everything as given.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared;
using Weldeza.Shared.Models;

using static Weldeza.Shared.Ensure.Argument;

namespace Weldeza.Shared.Models
{
    public class Project : IWorkspaceRelatedEntity
    {
        public long Id { get; }
        public long? ServerId { get; }
        public DateTimeOffset At { get; }

        public string Name { get; }
        public PropertySyncStatus NameSyncStatus { get; set; }

        public bool IsPrivate { get; }
        public PropertySyncStatus IsPrivateSyncStatus { get; set; }

        public bool IsActive { get; }
        public PropertySyncStatus IsActiveSyncStatus { get; set; }

        /// <summary>
        /// IsPinned has a setter, unlike the other values, so pinning can be changed on an existing
        /// instance.
        /// </summary>
        public bool IsPinned { get; set; }
        public PropertySyncStatus IsPinnedSyncStatus { get; set; }

        public bool? IsBillable { get; }

        public string Color { get; }
        public PropertySyncStatus ColorSyncStatus { get; set; }

        public long WorkspaceId { get; }
        public Workspace Workspace { get; }

        public long? ClientId { get; }
        public Client Client { get; }
        public PropertySyncStatus ClientIdSyncStatus { get; set; }

        public IReadOnlyList<long> TasksIds { get; }

        /// <summary>
        /// The empty-set initializer is always replaced by the constructor's assignment, so passing
        /// null leaves Permissions null.
        /// </summary>
        public HashSet<ProjectPermission> Permissions { get; } = new HashSet<ProjectPermission>();

        public bool IsDeleted { get; }
        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }

        public Project(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            bool isPrivate,
            bool isActive,
            bool isPinned,
            bool? isBillable,
            string color,
            long workspaceId,
            Workspace workspace,
            long? clientId,
            Client client,
            List<long> tasksIds,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage,
            HashSet<ProjectPermission> permissions)
        {
            // A null, empty or whitespace name becomes Resources.Unnamed before the guard runs, so
            // the guard checks the substitute rather than the caller's value.
            name = string.IsNullOrWhiteSpace(name) ? Resources.Unnamed : name;
            IsNotNullOrWhiteSpaceString(name, nameof(name));
            // Color gets no fallback, so the caller's value must pass the hex-color check as
            // given.
            IsValidHexColor(color, nameof(color));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            IsPrivate = isPrivate;
            IsActive = isActive;
            IsPinned = isPinned;
            IsBillable = isBillable;
            Color = color;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            ClientId = clientId;
            Client = client;
            // The caller's List is stored by reference behind a read-only interface, so changes
            // the caller makes to that list later show through TasksIds.
            TasksIds = tasksIds;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
            Permissions = permissions;
        }
    }
}
