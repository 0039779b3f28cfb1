/*
 * Time entry as received from the server: workspace, optional project and task, start,
 * description, tags, owner, sharing details and event metadata.
 */
using System;
using System.Collections.Generic;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;

namespace Weldeza.Shared.Models.Networking
{
    public interface INetworkingTimeEntry : IIdentifiable, IDeletable, ILastChangedDatable, IWorkspaceRelated, IProjectRelated
    {
        bool Billable { get; }
        DateTimeOffset Start { get; }
        /// <summary>
        /// Duration is nullable, so an entry can have no length, and callers must handle null
        /// before doing arithmetic with it.
        /// </summary>
        long? Duration { get; }
        string Description { get; }
        IEnumerable<long> TagIds { get; }
        long UserId { get; }
        INetworkingSharedTimeEntryInvitee[] SharedWith { get; }
        IEnumerable<long> SharedWithUserIds { get; }
        EventMetadata EventMetadata { get; }
    }
}
