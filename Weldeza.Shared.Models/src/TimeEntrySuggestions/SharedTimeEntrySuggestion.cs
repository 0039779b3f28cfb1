/*
 * Builds a time entry suggestion from a shared time entry invitation and records who owns the
 * shared entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.TimeEntrySuggestions;

public class SharedTimeEntrySuggestion : TimeEntrySuggestion
{
    /// <summary>
    /// Unlike the calendar variant, this passes the real invitation id and the invitees to the
    /// base, with source SharedTimeEntry. Null tag lists become empty there, and Owner is stored
    /// afterwards because the base has no parameter for it.
    /// </summary>
    public SharedTimeEntrySuggestion(
        long invitationId,
        string description,
        DateTimeOffset start,
        long? duration,
        long workspaceId,
        Workspace workspace,
        long userServerId,
        IEnumerable<UserAccount> invitees,
        string owner,
        bool isBillable = false,
        long? projectId = null,
        Project project = null,
        long? taskId = null,
        Task task = null,
        ImmutableList<long> tagsIds = null,
        ImmutableList<Tag> tags = null)
        : base(
            invitationId: invitationId,
            description: description,
            start: start, duration:
            duration,
            workspaceId: workspaceId,
            workspace: workspace,
            userServerId: userServerId,
            TimeEntrySuggestionSource.SharedTimeEntry,
            isBillable: isBillable,
            projectId: projectId,
            project: project,
            taskId: taskId,
            task: task,
            tagsIds: tagsIds,
            tags: tags,
            invitees)
    {
        Owner = owner;
    }

    /// <summary>
    /// Set once in the constructor and never checked, so it may be null.
    /// </summary>
    public string Owner { get; }
}
