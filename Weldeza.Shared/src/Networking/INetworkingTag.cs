namespace Weldeza.Shared.Models.Networking;

/// <summary>
/// A tag in the networking model; it belongs to the workspace named by WorkspaceId.
/// </summary>
public interface INetworkingTag : IIdentifiable, IDeletable, ILastChangedDatable
{
    string Name { get; }
    long WorkspaceId { get; }
}
