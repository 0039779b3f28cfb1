/*
 * One person a time entry is shared with, given by server user id and name.
 */
namespace Weldeza.Shared.Models.Networking.TimeEntriesSharing
{
    public interface INetworkingSharedTimeEntryInvitee
    {
        long UserServerId { get; }
        string Name { get; }
    }
}
