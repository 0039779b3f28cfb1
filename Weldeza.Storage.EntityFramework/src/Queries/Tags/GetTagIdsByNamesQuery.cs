/*
 * Finds the tags of one workspace, identified by its server id, whose names appear in a given
 * list, and returns their local or server ids depending on the requested id type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Storage.EntityFramework.Extensions;

namespace Weldeza.Storage.EntityFramework.Queries.Tags
{
    /// <summary>
    /// Returns either local ids or server ids of the tags in a server workspace whose names are in
    /// the given list.
    /// </summary>
    internal sealed class GetTagIdsByNamesQuery : DbQuery<IEnumerable<long>>
    {
        private readonly IEnumerable<string> names;
        private readonly long workspaceServerId;
        private readonly EntityIdType idType;

        public GetTagIdsByNamesQuery(
            DbQueryContext context,
            IEnumerable<string> names,
            long workspaceServerId,
            EntityIdType idType
        ) : base(context)
        {
            this.names = names;
            this.workspaceServerId = workspaceServerId;
            this.idType = idType;
        }

        protected override IEnumerable<long> ExecuteQuery()
        {
            using var db = CreateDbContext();
            // The result is built into a list here because the context is disposed when the method
            // exits, and a deferred query would then run against a disposed context. A name with
            // no matching tag adds nothing, and an empty list of names gives an empty result. The
            // ids come back in database order, not in the order of the names.
            return
                db.Tags
                    .ConditionalWhere(t => t.ServerId.HasValue, idType == EntityIdType.Server)
                    .Include(t => t.Workspace)
                    .Where(t => t.Workspace.ServerId == workspaceServerId)
                    .Where(t => names.Contains(t.Name))
                    .Select(t => idType == EntityIdType.Local ? t.Id : t.ServerId.Value)
                    .ToImmutableList();
        }
    }
}
