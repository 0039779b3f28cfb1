/*
 * A server entity tied to a workspace, exposing both the Workspace object and its WorkspaceId.
 */
namespace Weldeza.Shared.Models
{
    public interface IWorkspaceRelatedEntity : IServerEntity, IEntity
    {
        Workspace Workspace { get; }
        long WorkspaceId { get; }
    }
}
