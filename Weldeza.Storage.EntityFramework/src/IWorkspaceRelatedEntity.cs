/*
 * Marks a server-synced entity that belongs to a workspace, exposing the workspace navigation on
 * top of IServerEntity's key, server id and timestamp.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Queries.Sync;
using Task = System.Threading.Tasks.Task;

namespace Weldeza.Storage.EntityFramework
{
    internal interface IWorkspaceRelatedEntity : Entities.IServerEntity, IWorkspaceRelated
    {
        Entities.Workspace Workspace { get; }
    }
}
