/*
 * Immutable input for creating a tag, with its creation origin and action.
 */
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Shared.Models.DTO;

public record CreateTagDto(
    string Name,
    long WorkspaceLocalId,
    EntityCreationOrigin EntityCreationOrigin,
    EntityCreationAction EntityCreationAction);
