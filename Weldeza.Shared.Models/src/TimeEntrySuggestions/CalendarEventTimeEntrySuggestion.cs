/*
 * Builds a time entry suggestion from an external calendar event, fixing its source and giving it
 * no invitation.
 */
using System;
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.TimeEntrySuggestions;

public class CalendarEventTimeEntrySuggestion : TimeEntrySuggestion
{
    /// <summary>
    /// Forwards everything to the base with invitationId 0 and source ExternalCalendarEvent, and
    /// passes no invitees. Null tag lists are turned into empty lists in the base, so a suggestion
    /// without tags still has empty lists.
    /// </summary>
    public CalendarEventTimeEntrySuggestion(
        string description,
        DateTimeOffset start,
        long? duration,
        long workspaceId,
        Workspace workspace,
        long userServerId,
        bool isBillable = false,
        long? projectId = null,
        Project project = null,
        long? taskId = null,
        Task task = null,
        ImmutableList<long> tagsIds = null,
        ImmutableList<Tag> tags = null)

        : base(
            invitationId: 0,
            description: description,
            start: start, duration:
            duration,
            workspaceId: workspaceId,
            workspace: workspace,
            userServerId: userServerId,
            TimeEntrySuggestionSource.ExternalCalendarEvent,
            isBillable: isBillable,
            projectId: projectId,
            project: project,
            taskId: taskId,
            task: task,
            tagsIds: tagsIds,
            tags: tags) { }
}
