/*
 * Represents one time entry as an immutable core of values, each paired with a settable
 * per-property sync status. Mutable extras hold sharing, pomodoro, autotracking and start-origin
 * data. The constructor guards the start time, the description and the duration, then stores the
 * values. Invitees are copied into a fresh list, and a null duration marks the entry as still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.Pomodoro;

using static Weldeza.Shared.Ensure.Argument;

namespace Weldeza.Shared.Models
{
    public class TimeEntry : IServerEntity
    {
        public long Id { get; }
        public long? ServerId { get; }
        public DateTimeOffset At { get; }
        public string Description { get; }
        public PropertySyncStatus DescriptionSyncStatus { get; set; }
        public DateTimeOffset Start { get; }
        public PropertySyncStatus StartSyncStatus { get; set; }
        public long? Duration { get; }
        public PropertySyncStatus DurationSyncStatus { get; set; }
        public bool IsBillable { get; }
        public PropertySyncStatus IsBillableSyncStatus { get; set; }
        public long WorkspaceId { get; }
        public Workspace Workspace { get; }
        public PropertySyncStatus WorkspaceIdSyncStatus { get; set; }
        public long? ProjectId { get; }
        public Project Project { get; }
        public PropertySyncStatus ProjectIdSyncStatus { get; set; }
        public long? TaskId { get; }
        public Task Task { get; }
        public PropertySyncStatus TaskIdSyncStatus { get; set; }

        /// <summary>
        /// The constructor never fills this set, so it starts empty on every new instance and is
        /// populated only through its setter.
        /// </summary>
        public HashSet<long> SharedWithServerUserIds { get; set; } = new HashSet<long>();
        /// <summary>
        /// This initializer is always overwritten by the constructor, which stores a copy of the
        /// invitees argument, or an empty list when that argument is null.
        /// </summary>
        public List<UserAccount> Invitees { get; set; } = new List<UserAccount>();
        public PropertySyncStatus SharedWithServerUserIdsSyncStatus { get; set; }

        /// <summary>
        /// The pomodoro context, the autotracking context and the start origin are not constructor
        /// arguments; they stay null until set after construction.
        /// </summary>
        public PomodoroContext PomodoroContext { get; set; } = null;
        public AutotrackingContext AutotrackingContext { get; set; } = null;
        public TimeEntryStartOrigin? StartOrigin { get; set; } = null;

        /// <summary>
        /// TagsIds and Tags are stored independently, and nothing checks that the ids match the tag
        /// objects.
        /// </summary>
        public ImmutableList<long> TagsIds { get; }
        public ImmutableList<Tag> Tags { get; }
        public PropertySyncStatus TagsIdsSyncStatus { get; set; }

        public long UserServerId { get; }

        public bool IsInaccessible { get; }

        public bool IsDeleted { get; }
        public DateTimeOffset? ServerDeletedAt { get; }

        public SyncStatus SyncStatus { get; }
        public string LastSyncErrorMessage { get; }

        /// <summary>
        /// Duration is only null while the entry is running; a stopped entry holds a non-negative
        /// value, so a Duration of 0 still counts as stopped.
        /// </summary>
        public bool IsRunning => Duration == null;

        public TimeEntry(
            long id,
            long? serverId,
            DateTimeOffset at,
            string description,
            DateTimeOffset start,
            long? duration,
            bool isBillable,
            long workspaceId,
            Workspace workspace,
            long? projectId,
            Project project,
            long? taskId,
            Task task,
            long userServerId,
            ImmutableList<long> tagsIds,
            ImmutableList<Tag> tags,
            IEnumerable<UserAccount> invitees,
            bool isInaccessible,
            bool isDeleted,
            DateTimeOffset? serverDeletedAt,
            SyncStatus syncStatus,
            string lastSyncErrorMessage)
        {
            // The start must be a defined DateTimeOffset and the description must not be null; an
            // empty description is still accepted.
            IsDefinedDateTimeOffset(start, nameof(start));
            IsNotNull(description, nameof(description));
            // The rule accepts null (running) or zero and above; for example, a duration of -1
            // fails this check, while 0 and 3600 pass.
            Satisfies(() => duration == null || duration >= 0, nameof(duration), "Duration must be 'null', or a non-negative number");

            Id = id;
            ServerId = serverId;
            At = at;
            Description = description;
            Start = start;
            Duration = duration;
            IsBillable = isBillable;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            ProjectId = projectId;
            Project = project;
            TaskId = taskId;
            Task = task;
            UserServerId = userServerId;
            TagsIds = tagsIds;
            Tags = tags;
            // ToList copies the invitees, so later changes to the caller's sequence do not affect
            // this entry, and a null sequence becomes an empty list.
            Invitees = invitees?.ToList() ?? new List<UserAccount>();
            IsInaccessible = isInaccessible;
            IsDeleted = isDeleted;
            ServerDeletedAt = serverDeletedAt;
            // Only the object-level sync fields are set; every per-property sync status is left at
            // its default.
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
        }
    }
}
