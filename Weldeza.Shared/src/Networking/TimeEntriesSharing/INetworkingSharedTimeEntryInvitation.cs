/*
 * Invitation to a shared time entry: who shared it, a pending, accepted or rejected status, and
 * the entry itself, plus identity, deletion, workspace and project links.
 */
using Weldeza.Shared.Models.TimeEntriesSharing;

namespace Weldeza.Shared.Models.Networking.TimeEntriesSharing
{
    public interface INetworkingSharedTimeEntryInvitation : IIdentifiable, IDeletable, ILastChangedDatable, IWorkspaceRelated, IProjectRelated
    {
        long SharedByUserServerId { get; }
        string SharedByUserName { get; }
        SharedTimeEntryInvitationStatus Status { get; }
        INetworkingSharedTimeEntry TimeEntry { get; }
    }
}
