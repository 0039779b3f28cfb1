using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.TimeEntrySuggestions;

/// <summary>
/// Source is get-only with no setter here, so subclasses fix it through the base constructor.
/// </summary>
public abstract class TimeEntrySuggestion : TimeEntry
{
    public TimeEntrySuggestionSource Source { get; }

    /// <summary>
    /// The shared time entry invitation a suggestion comes from; 0 for other sources.
    /// </summary>
    public long InvitationId { get; }

    /// <summary>
    /// A suggestion is not stored, so it has no local or server id and counts as in sync.
    /// </summary>
    protected TimeEntrySuggestion(
        long invitationId,
        string description,
        DateTimeOffset start,
        long? duration,
        long workspaceId,
        Workspace workspace,
        long userServerId,
        TimeEntrySuggestionSource source,
        bool isBillable = false,
        long? projectId = null,
        Project project = null,
        long? taskId = null,
        Task task = null,
        ImmutableList<long> tagsIds = null,
        ImmutableList<Tag> tags = null,
        IEnumerable<UserAccount> invitees = null)
        : base(0, null, start, description, start, duration, isBillable, workspaceId, workspace,
            projectId, project, taskId, task, userServerId,
            tagsIds ?? ImmutableList<long>.Empty, tags ?? ImmutableList<Tag>.Empty, invitees,
            false, false, null, SyncStatus.InSync, null)
    {
        InvitationId = invitationId;
        Source = source;
    }
}
