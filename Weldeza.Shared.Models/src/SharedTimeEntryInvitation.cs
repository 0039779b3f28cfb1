/*
 * Describes an invitation to a shared time entry as an immutable record. It holds who shared the
 * entry, the invitees, the entry's details and the invitation's status. Accepted turns that status
 * into a three-state bool: true for accepted, false for rejected and null for pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.TimeEntriesSharing;

namespace Weldeza.Shared.Models
{
    public class SharedTimeEntryInvitation : IWorkspaceRelatedEntity, IUserResolvableEntity
    {
        public long Id { get; }
        public long? ServerId { get; }
        public DateTimeOffset At { get; }

        public string Description { get; }

        public long WorkspaceId { get; }
        public Workspace Workspace { get; }

        public long? ProjectId { get; }
        public Project Project { get; }

        public ImmutableList<Tag> Tags { get; }
        public DateTimeOffset Start { get; }

        public long? Duration { get; }
        /// <summary>
        /// UserServerId and Owner are filled from the sharing user's server id and name, so they
        /// identify who sent the invitation, not an invitee.
        /// </summary>
        public long UserServerId { get; }
        public IEnumerable<UserAccount> Invitees { get; }
        public string Owner { get; }

        public bool IsBillable { get; }
        public long? TaskId { get; }
        public Task Task { get; }

        public SharedTimeEntryInvitationStatus Status { get; }
        /// <summary>
        /// Any status outside the three mapped values, such as an undefined value cast to the enum,
        /// throws InvalidOperationException when this property is read.
        /// </summary>
        public bool? Accepted => Status switch
        {
            SharedTimeEntryInvitationStatus.Accepted => true,
            SharedTimeEntryInvitationStatus.Rejected => false,
            SharedTimeEntryInvitationStatus.Pending => null,
            _ => throw new InvalidOperationException()
        };

        /// <summary>
        /// The caller supplies this flag; nothing in this class checks Invitees to derive it.
        /// </summary>
        public bool ReferencesUnknownUsers { get; }

        /// <summary>
        /// No argument is validated; description, invitees, tags and the related entities are
        /// stored as given and may be null, and the enumerable is not copied.
        /// </summary>
        public SharedTimeEntryInvitation(
            long id,
            long? serverId,
            DateTimeOffset at,
            string description,
            DateTimeOffset start,
            long? duration,
            long workspaceId,
            Workspace workspace,
            long sharedByUserServerId,
            string sharedByUserName,
            IEnumerable<UserAccount> invitees,
            bool isBillable,
            long? projectId,
            Project project,
            long? taskId,
            Task task,
            ImmutableList<Tag> tags,
            SharedTimeEntryInvitationStatus status,
            bool referencesUnknownUsers)
        {
            Id = id;
            ServerId = serverId;
            At = at;
            Description = description;
            Start = start;
            Duration = duration;
            WorkspaceId = workspaceId;
            Workspace = workspace;
            UserServerId = sharedByUserServerId;
            Invitees = invitees;
            Owner = sharedByUserName;
            IsBillable = isBillable;
            ProjectId = projectId;
            Project = project;
            TaskId = taskId;
            Task = task;
            Tags = tags;
            Status = status;
            ReferencesUnknownUsers = referencesUnknownUsers;
        }
    }
}
