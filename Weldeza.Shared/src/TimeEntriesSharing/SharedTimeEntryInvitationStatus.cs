/*
 * Invitation state: pending, accepted or rejected, numbered 0 to 2.
 */
namespace Weldeza.Shared.Models.TimeEntriesSharing
{
    public enum SharedTimeEntryInvitationStatus
    {
        Pending,
        Accepted,
        Rejected
    }
}
