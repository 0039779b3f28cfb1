/*
 * User group listing the server ids of its workspaces and its member users.
 */
namespace Weldeza.Shared.Models.Networking;

public interface INetworkingUserGroup
{
    public long Id { get; }
    public string Name { get; }
    public long[] WorkspacesServerIds { get; }
    public INetworkingUserGroupUser[] Users { get; }
}
