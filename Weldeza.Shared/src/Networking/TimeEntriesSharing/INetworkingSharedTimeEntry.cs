/*
 * Read-only time entry as carried inside a sharing invitation, with no id, owner or deletion time
 * of its own. Its tags use the name TagsIds, not TagIds.
 */
using System;
using System.Collections.Generic;

namespace Weldeza.Shared.Models.Networking.TimeEntriesSharing
{
    public interface INetworkingSharedTimeEntry
    {
        string Description { get; }
        DateTimeOffset At { get; }
        DateTimeOffset Start { get; }
        long? Duration { get; }
        bool IsBillable { get; }
        long WorkspaceId { get; }
        long? ProjectId { get; }
        long? TaskId { get; }
        IEnumerable<long> TagsIds { get; }
        INetworkingSharedTimeEntryInvitee[] SharedWith { get; }
    }
}
