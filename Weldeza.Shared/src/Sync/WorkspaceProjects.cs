/*
 * Record equality compares the two id lists by reference, not contents.
 */
using System.Collections.Immutable;

namespace Weldeza.Shared.Models.Sync
{
    public record WorkspaceProjects(long WorkspaceId, ImmutableList<long> ProjectIds, ImmutableList<long> TaskIds);
}
