/*
 * One member of a user group, with an id, a name and an active flag.
 */
namespace Weldeza.Shared.Models.Networking;

public interface INetworkingUserGroupUser
{
	public long Id { get; }
	public string Name { get; }
	public bool IsActive { get; }
}
