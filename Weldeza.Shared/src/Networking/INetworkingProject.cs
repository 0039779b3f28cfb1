/*
 * Project as exchanged with the server: an optional client, privacy, active and pinned flags, a
 * colour, optional billing, template, estimate, rate and currency, and a settable permission list.
 */
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Shared.Models.Networking;

public interface INetworkingProject : IIdentifiable, IDeletable, ILastChangedDatable, IUniqueName, IWorkspaceRelated
{
    long? ClientId { get; }

    bool IsPrivate { get; }

    bool Active { get; }

    bool Pinned { get; }

    string Color { get; }

    bool? Billable { get; }

    bool? Template { get; }

    bool? AutoEstimates { get; }

    long? EstimatedHours { get; }

    double? Rate { get; }

    string Currency { get; }

    int? ActualHours { get; }

    ProjectPermission[] Permissions { get; set; }
}
