/*
 * Workspace from the server: its name, owning organization, optional billing defaults, logo, time
 * entry constraints, optional hiding of start and end times, and a settable permission list.
 */
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Shared.Models.Networking
{
    public interface INetworkingWorkspace : IIdentifiable, IDeletable, ILastChangedDatable
    {
        string Name { get; }
        long OrganizationId { get; }
        bool? ProjectsBillableByDefault { get; }
        bool? ProjectsEnforceBillable { get; }
        string LogoUrl { get; }
        TimeEntryConstraints TimeEntryConstraints { get; }
        bool? HideStartEndTimes { get; }
        WorkspacePermission[] Permissions { get; set; }
    }
}
