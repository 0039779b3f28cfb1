using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Storage.EntityFramework.Extensions;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed partial class GetEntityByIdQuery<T>
    {
        /// <summary>
        /// The entity with the local or server id, with its workspace when it has one; null when
        /// no row has that id.
        /// </summary>
        private TModel getEntity<TDbEntity, TModel>()
            where TDbEntity : class, Entities.IServerEntity
        {
            using var dbContext = CreateDbContext();
            var isWorkspaceRelatedEntity = typeof(TDbEntity).ImplementsOrDerivesFrom(typeof(IWorkspaceRelatedEntity));

            return dbContext.Set<TDbEntity>()
                .ConditionalWhere(entity => entity.Id == id, idType == EntityIdType.Local)
                .ConditionalWhere(entity => entity.ServerId == id, idType == EntityIdType.Server)
                .ConditionalInclude(nameof(IWorkspaceRelatedEntity.Workspace), isWorkspaceRelatedEntity)
                .AsNoTracking()
                .Take(1)
                .ProjectTo<TDbEntity, TModel>()
                .SingleOrDefault();
        }
    }
}
