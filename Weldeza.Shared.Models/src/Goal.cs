/*
 * Holds a time-tracking goal with a target duration, a comparison, a recurrence, the tracked time,
 * a streak, and the projects, tasks and tags it is filtered by. Most values are read-only, but
 * each editable one is paired with a settable PropertySyncStatus. Sync code can therefore mark
 * single properties without rebuilding the object. IsAchieved is the only value computed here; the
 * rest are stored exactly as passed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Weldeza.Shared.Models.Goals;

namespace Weldeza.Shared.Models
{
    public class Goal : IWorkspaceRelatedEntity
    {
        public long Id { get; }

        public string Name { get; }
        /// <summary>
        /// Name is read-only while its sync status is settable; the same pairing holds for Icon,
        /// Target, Comparison, LastNotifiedAt and EndDate.
        /// </summary>
        public PropertySyncStatus NameSyncStatus { get; set; }

        public GoalIcon Icon { get; }
        public PropertySyncStatus IconSyncStatus { get; set; }

        public TimeSpan Target { get; }
        public PropertySyncStatus TargetSyncStatus { get; set; }

        public GoalComparison Comparison { get; }
        public PropertySyncStatus ComparisonSyncStatus { get; set; }

        public DateTimeOffset? LastNotifiedAt { get; }
        public PropertySyncStatus LastNotifiedAtSyncStatus { get; set; }

        public GoalRecurrence Recurrence { get; }

        /// <summary>
        /// True once any recurrence has completed, unless a notification was already given on or
        /// after that end day. Only calendar days are compared: with an end on the 10th, a
        /// notification on the 9th gives true and one on the 10th gives false. Each Date uses its
        /// own value's offset, not a shared time zone.
        /// </summary>
        public bool IsAchieved
            => LastCompletedRecurrenceEndDate.HasValue
            && (!LastNotifiedAt.HasValue || LastNotifiedAt.Value.Date < LastCompletedRecurrenceEndDate.Value.Date);

        /// <summary>
        /// Nullable, unlike the plain IsBillable on Favorite, so a goal can leave billability
        /// unset.
        /// </summary>
        public bool? IsBillable { get; }

        public DateTimeOffset? EndDate { get; }
        public PropertySyncStatus EndDateSyncStatus { get; set; }

        /// <summary>
        /// ProjectIds and Projects, and likewise the task and tag pairs, are separate lists stored
        /// as passed, with no check that they match.
        /// </summary>
        public ImmutableList<long> ProjectIds { get; }

        public ImmutableList<Project> Projects { get; }

        public ImmutableList<long> TaskIds { get; }

        public ImmutableList<Task> Tasks { get; }

        public ImmutableList<long> TagsIds { get; }

        public ImmutableList<Tag> Tags { get; }

        /// <summary>
        /// The tracked time comes in ready-made through the constructor; the goal does not compute
        /// it from time entries.
        /// </summary>
        public TimeSpan Tracked { get; }

        public GoalStatus Status { get; }

        public int Streak { get; }

        public bool IsActive { get; }

        public DateTimeOffset StartDate { get; }

        /// <summary>
        /// IsAchieved depends on this value together with LastNotifiedAt.
        /// </summary>
        public DateTimeOffset? LastCompletedRecurrenceEndDate { get; }

        public DateTimeOffset? CurrentRecurrenceStartDate { get; }

        public DateTimeOffset? CurrentRecurrenceEndDate { get; }

        public long UserServerId { get; }

        public Workspace Workspace { get; }

        public long WorkspaceId { get; }

        public long? ServerId { get; }

        public DateTimeOffset At { get; }

        public bool IsDeleted { get; }

        public SyncStatus SyncStatus { get; }

        public string LastSyncErrorMessage { get; }

        /// <summary>
        /// Same pattern as on Favorite: the constructor replaces this default with its argument,
        /// null included, and stores the caller's set by reference.
        /// </summary>
        public HashSet<GoalPermission> Permissions { get; set; } = new HashSet<GoalPermission>();

        /// <summary>
        /// No argument is checked or normalized, so a null name or null lists pass straight through
        /// to the properties.
        /// </summary>
        public Goal(
            long id,
            long? serverId,
            DateTimeOffset at,
            string name,
            GoalIcon icon,
            TimeSpan target,
            TimeSpan tracked,
            GoalComparison comparison,
            GoalRecurrence recurrence,
            GoalStatus status,
            int streak,
            bool? isBillable,
            bool isActive,
            DateTimeOffset startDate,
            DateTimeOffset? endDate,
            DateTimeOffset? lastNotifiedAt,
            DateTimeOffset? lastCompletedRecurrenceEndDate,
            DateTimeOffset? currentRecurrenceStartDate,
            DateTimeOffset? currentRecurrenceEndDate,
            ImmutableList<long> projectIds,
            ImmutableList<Project> projects,
            ImmutableList<long> taskIds,
            ImmutableList<Task> tasks,
            ImmutableList<long> tagsIds,
            ImmutableList<Tag> tags,
            long workspaceId,
            Workspace workspace,
            long userServerId,
            bool isDeleted,
            SyncStatus syncStatus,
            string lastSyncErrorMessage,
            HashSet<GoalPermission> permissions)
        {
            Id = id;
            ServerId = serverId;
            At = at;
            Name = name;
            Icon = icon;
            Target = target;
            Tracked = tracked;
            Comparison = comparison;
            Recurrence = recurrence;
            Status = status;
            Streak = streak;
            IsBillable = isBillable;
            IsActive = isActive;
            StartDate = startDate;
            EndDate = endDate;
            LastNotifiedAt = lastNotifiedAt;
            LastCompletedRecurrenceEndDate = lastCompletedRecurrenceEndDate;
            CurrentRecurrenceStartDate = currentRecurrenceStartDate;
            CurrentRecurrenceEndDate = currentRecurrenceEndDate;
            ProjectIds = projectIds;
            Projects = projects;
            TaskIds = taskIds;
            Tasks = tasks;
            TagsIds = tagsIds;
            Tags = tags;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            UserServerId = userServerId;
            IsDeleted = isDeleted;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;
            Permissions = permissions;
        }
    }
}
