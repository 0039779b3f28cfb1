/*
 * Organization with a name and a settable list of organization permissions.
 */
namespace Weldeza.Shared.Models.Networking;

public interface INetworkingOrganization : IIdentifiable, IDeletable, ILastChangedDatable
{
    string Name { get; }
    OrganizationPermission[] Permissions { get; set; }
}
