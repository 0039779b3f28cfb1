/*
 * Immutable pair of an entity id and its workspace id, set at construction.
 */
namespace Weldeza.Shared.Models.Sync
{
    public sealed class ModificationMeta
    {
        public ModificationMeta(long id, long workspaceId)
        {
            Id = id;
            WorkspaceId = workspaceId;
        }

        public long Id { get; }
        public long WorkspaceId { get; }
    }
}
