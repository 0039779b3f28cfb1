/*
 * Generic query factory over server entity types, where EntityIdType chooses whether the ids are
 * local or server ids. It also counts entities and imports time entry DTOs into a workspace.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface IEntitiesDatabaseQueryFactory
    {
        IQuery<Task<T>> GetById<T>(long id, EntityIdType idType = EntityIdType.Local)
            where T : class, IServerEntity;

        IQuery<Task<ImmutableList<T>>> GetEntitiesForWorkspace<T>(long workspaceId, EntityIdType idType = EntityIdType.Local, bool onlyAccessible = true)
            where T : IWorkspaceRelatedEntity;


        IQuery<Task<ImmutableList<T>>> GetMultipleByIds<T>(long[] ids, EntityIdType idType = EntityIdType.Local)
            where T : IServerEntity;

        /// <summary>
        /// Unlike the lookups above, deletion has no default id type, so callers must state whether
        /// the ids are local or server ids.
        /// </summary>
        IQuery<Task<Unit>> DeleteByIds<T>(long[] ids, EntityIdType idType)
            where T : IServerEntity;

        IQuery<Task<EntitiesCount>> GetUnsyncedEntitiesCount();

        IQuery<Task<EntitiesCount>> GetEntitiesCount();
        IQuery<Task<Unit>> Import(long workspaceLocalId, IEnumerable<ImportedTimeEntryDto> importEntities);
    }
}
