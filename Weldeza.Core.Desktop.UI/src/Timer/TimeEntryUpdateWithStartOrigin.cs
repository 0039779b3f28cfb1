/*
 * Carries a TimeEntryUpdate together with a TimeEntryStartOrigin, forwarding every update field
 * unchanged to the base record.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.Timer;

/// <summary>
/// Origin is the only required value. Omitted fields take their default Option, and
/// StartTimeEntryIfNotRunning defaults to false.
/// </summary>
public record TimeEntryUpdateWithStartOrigin(
    TimeEntryStartOrigin Origin,
    Option<long> WorkspaceId = default,
    Option<string> Description = default,
    Option<bool> IsBillable = default,
    Option<TimeEntryUpdate.ProjectUpdate> ProjectAndTask = default,
    Option<TimeEntryUpdate.TagsUpdate> Tags = default,
    Option<TimeEntryUpdate.InviteesUpdate> Sharing = default,
    Option<DateTimeOffset> StartTime = default,
    Option<long?> Duration = default,
    bool StartTimeEntryIfNotRunning = false
) : TimeEntryUpdate(
    WorkspaceId,
    Description,
    IsBillable,
    ProjectAndTask,
    Tags,
    Sharing,
    StartTime,
    Duration,
    StartTimeEntryIfNotRunning
) {
    /// <summary>
    /// Wraps an existing update. Each field is copied by position into the primary constructor, so
    /// the argument order here must match its parameter list.
    /// </summary>
    public TimeEntryUpdateWithStartOrigin(TimeEntryUpdate timeEntryUpdate, TimeEntryStartOrigin origin)
        : this(
            origin,
            timeEntryUpdate.WorkspaceId,
            timeEntryUpdate.Description,
            timeEntryUpdate.IsBillable,
            timeEntryUpdate.ProjectAndTask,
            timeEntryUpdate.Tags,
            timeEntryUpdate.Sharing,
            timeEntryUpdate.StartTime,
            timeEntryUpdate.Duration,
            timeEntryUpdate.StartTimeEntryIfNotRunning
        ) {
    }
}
