/*
 * Immutable record of a new client's name, local workspace id, creation origin and creation
 * action.
 */
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO
{
    public record CreateClientDto(
        string Name,
        long WorkspaceLocalId,
        EntityCreationOrigin EntityCreationOrigin,
        EntityCreationAction EntityCreationAction);
}
