/*
 * Plain user account record with an id, name, email string and active flag, and no shared base
 * interfaces.
 */
namespace Weldeza.Shared.Models.Networking;

public interface INetworkingUserAccount
{
    public long Id { get; }
    public string Name { get; }
    public string Email { get; }
    public bool IsActive { get; }
}
