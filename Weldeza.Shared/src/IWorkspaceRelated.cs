/*
 * Marks types that belong to exactly one workspace, whose id is required and not nullable.
 */
namespace Weldeza.Shared.Models
{
    public interface IWorkspaceRelated
    {
        long WorkspaceId { get; }
    }
}
