/*
 * Client as exchanged with the server, combining the shared base members with a settable Archived
 * flag.
 */
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Shared.Models.Networking;

public interface INetworkingClient : IIdentifiable, IDeletable, ILastChangedDatable, IUniqueName, IWorkspaceRelated
{
    bool Archived { get; set; }
}
