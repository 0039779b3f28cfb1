/*
 * Inserts a new client for the given workspace, stamped with the current time and marked as
 * needing sync, and returns it as a shared model. The constructor rejects a blank name before any
 * database work happens. ExecuteQuery then opens a context, adds and saves the entity, and loads
 * its Workspace reference. It projects the tracked entity only after that, so the returned model
 * is built from the saved row.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;
using Client = Weldeza.Storage.EntityFramework.Entities.Client;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class CreateClientQuery : DbQuery<Weldeza.Shared.Models.Client>
    {
        private readonly string name;
        private readonly long workspaceLocalId;
        private readonly CurrentTimeProvider getCurrentTime;

        public CreateClientQuery(DbQueryContext context, CurrentTimeProvider currentTimeProvider, string name, long workspaceLocalId)
            : base(context)
        {
            // A null, empty or whitespace-only name such as "  " throws here, so no query object
            // with an invalid name is ever built.
            if (String.IsNullOrWhiteSpace(name))
                throw new InvalidOperationException($"{nameof(Client)}'s name must be set.");

            getCurrentTime = currentTimeProvider;
            this.name = name;
            this.workspaceLocalId = workspaceLocalId;
        }


        protected override Weldeza.Shared.Models.Client ExecuteQuery()
        {
            using (var context = CreateDbContext())
            {
                var client = new Client
                {
                    Name = name,
                    WorkspaceId = workspaceLocalId,
                    At = getCurrentTime(),
                    SyncStatus = SyncStatus.SyncNeeded
                };

                context.Clients.Add(client);
                context.SaveChanges();
                // The Workspace navigation is loaded after SaveChanges so it is populated on the
                // entity before ProjectTo maps it.
                context.Entry(client).Reference(c => c.Workspace).Load();
                return client.ProjectTo<Weldeza.Shared.Models.Client>();
            }
        }
    }
}
