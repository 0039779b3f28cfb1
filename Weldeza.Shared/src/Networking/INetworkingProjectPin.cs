namespace Weldeza.Shared.Models.Networking;

/// <summary>
/// Whether a project is pinned, as pushed to the server.
/// </summary>
public interface INetworkingProjectPin
{
    long ProjectId { get; }
    bool IsPinned { get; }
}
