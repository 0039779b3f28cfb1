/*
 * Task belonging to a project and workspace, with an optional user id and estimate, and tracked
 * seconds as a long.
 */
namespace Weldeza.Shared.Models.Networking;

public interface INetworkingTask : IIdentifiable, IDeletable, ILastChangedDatable
{
    string Name { get; }
    long ProjectId { get; }
    long WorkspaceId { get; }
    long? UserId { get; }
    long? EstimatedSeconds { get; }
    bool Active { get; }
    long TrackedSeconds { get; }
}
