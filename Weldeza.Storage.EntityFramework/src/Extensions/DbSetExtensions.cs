/*
 * Query helpers that filter entities by local, server or workspace id, fetch single matches, mark
 * rows for deletion by id without loading them, and append sequences to lists or sets. The filters
 * stay deferred, so they compose with further LINQ and run as one query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    using Weldeza.Storage.EntityFramework.Entities;
    internal static class DbSetExtensions
    {
        /// <summary>
        /// ServerId is nullable, so .Value gives the plain long that ids.Contains expects.
        /// </summary>
        public static IQueryable<T> WhereServerIdIn<T>(this IQueryable<T> query, IEnumerable<long> ids)
            where T: class, IServerEntity
                => query.Where(e => ids.Contains(e.ServerId.Value));

        public static IQueryable<T> WhereServerIdNotIn<T>(this IQueryable<T> query, IEnumerable<long> ids)
            where T: class, IServerEntity
                => query.Where(e => !ids.Contains(e.ServerId.Value));

        public static IQueryable<T> WhereLocalIdIn<T>(this IQueryable<T> query, IEnumerable<long> ids)
            where T: class, IEntity
                => query.Where(e => ids.Contains(e.Id));

        public static IQueryable<T> WhereWorkspaceIdIn<T>(this IQueryable<T> query, IEnumerable<long> ids)
            where T: class, IWorkspaceRelated
                => query.Where(e => ids.Contains(e.WorkspaceId));

        public static T WithLocalId<T>(this IQueryable<T> query, long localId)
            where T: class, IEntity
                => query.FirstOrDefault(e => e.Id == localId);

        /// <summary>
        /// This is a lifted comparison, so an entity whose ServerId is null never equals serverId
        /// and is never returned.
        /// </summary>
        public static T WithServerId<T>(this IQueryable<T> query, long serverId)
            where T: class, IServerEntity
                => query.FirstOrDefault(e => e.ServerId == serverId);

        public static long? GetLocalIdFromServerId<T>(this IQueryable<T> query, long serverId)
            where T: class, IServerEntity
        {
            // Projecting only Id keeps the query small, and an empty result can be told apart from
            // a real local id of 0.
            var results = query.Where(e => e.ServerId == serverId).Select(e => e.Id).ToList();
            return results.None() ? null : results.First();
        }

        public static void MarkForDeletion<TEntity>(this IQueryable<TEntity> query, WeldezaDatabase db)
            where TEntity: class, IEntity, new()
        {
            // Builds stub entities that carry only the Id, so rows are marked deleted without
            // being loaded; the deletes run at the next save.
            var entities = query
                .Select(e => e.Id)
                .Select(id => new TEntity { Id = id })
                .AsEnumerable();

            db.Set<TEntity>().RemoveRange(entities);
        }

        public static void MarkForDeletion<TEntity>(this IEnumerable<long> ids, WeldezaDatabase db)
            where TEntity: class, IEntity, new()
        {
            var entities = ids
                .Select(id => new TEntity { Id = id })
                .AsEnumerable();

            db.Set<TEntity>().RemoveRange(entities);
        }

        public static IEnumerable<T> AddTo<T>(
            this IEnumerable<T> collection,
            List<T> list
        )
        {
            // The source is materialized once, so the list and the returned sequence share the
            // same items and the source is not enumerated twice.
            var items = collection.ToList();
            list.AddRange(items);
            return items;
        }

        public static IEnumerable<T> AddTo<T>(
            this IEnumerable<T> collection,
            DbSet<T> set
        ) where T: class
        {
            set.AddRange(collection);
            // Returns the sequence it was given, so enumerating it again re-runs the source.
            return collection;
        }
    }
}
