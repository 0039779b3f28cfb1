/*
 * Projects a Client onto the lightweight dropdown DTO, keeping only its Id and Name.
 */
using Weldeza.Shared.Models.AutoComplete;

namespace Weldeza.Shared.Models.Extensions;

public static class ClientExtensions
{
    public static ClientDropDownDto ToClientDropDownDto(this Client client)
        => new ClientDropDownDto(client.Id, client.Name);
}
