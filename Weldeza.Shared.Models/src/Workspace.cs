/*
 * Represents a workspace with its sync state, billing defaults and rules for which entry fields
 * are required. The constructor fixes identity, flags and sync fields after checking the name. The
 * organization link, permissions and user fetch time are left for callers to fill in later through
 * setters, and the four required-field flags can also be changed afterwards.
 */
using System;
using System.Collections.Generic;

namespace Weldeza.Shared.Models
{
    public class Workspace : IServerEntity
    {
        public long Id { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public string Name { get; }

        public string LogoUrl { get; }

        public bool OnlyAdminsMayCreateTags { get; }

        public bool ProjectsBillableByDefault { get; }

        public bool ProjectsEnforceBillable { get; }

        public bool IsProjectRequired { get; set; }

        public bool IsTaskRequired { get; set; }

        public bool IsTagRequired { get; set; }

        public bool IsDescriptionRequired { get; set; }

        public bool IsInaccessible { get; }

        public bool IsDeleted { get; }

        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        public bool HideStartEndTimes { get; }

        public long? OrganizationId { get; set; }

        /// <summary>
        /// Starts as null until a caller links it; OrganizationId has its own setter, and nothing
        /// here keeps the two in step.
        /// </summary>
        public Organization Organization { get; set; } = null;

        public DateTimeOffset? UsersLastFetchedAt { get; set; }

        /// <summary>
        /// Starts as an empty set rather than null, so callers can add permissions or test
        /// membership without a null check.
        /// </summary>
        public HashSet<WorkspacePermission> Permissions { get; set; } = new HashSet<WorkspacePermission>();

        /// <summary>
        /// projectsEnforceBillable comes last in the parameter list even though its property sits
        /// next to ProjectsBillableByDefault, so positional callers must pass it after
        /// hideStartEndTimes.
        /// </summary>
        public Workspace(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            string logoUrl,
            bool projectsBillableByDefault,
            bool isProjectRequired,
            bool isTaskRequired,
            bool isTagRequired,
            bool isDescriptionRequired,
            bool isInaccessible,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage,
            bool hideStartEndTimes,
            bool projectsEnforceBillable)
        {
            Ensure.Argument.IsNotNullOrEmpty(name, nameof(name));

            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            LogoUrl = logoUrl;
            ProjectsBillableByDefault = projectsBillableByDefault;
            ProjectsEnforceBillable = projectsEnforceBillable;
            IsProjectRequired = isProjectRequired;
            IsTaskRequired = isTaskRequired;
            IsTagRequired = isTagRequired;
            IsDescriptionRequired = isDescriptionRequired;
            IsInaccessible = isInaccessible;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
            HideStartEndTimes = hideStartEndTimes;
        }
    }
}
