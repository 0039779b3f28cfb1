/*
 * Loads shared time-entry invitations with their workspace, project and client, task, tags and
 * invitees. It keeps only those with status 0, no references to unknown users and a set duration,
 * and maps them to an immutable list of shared models.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal class GetSharedTimeEntryInvitationsQuery : DbQuery<ImmutableList<SharedTimeEntryInvitation>>
    {
        public GetSharedTimeEntryInvitationsQuery(DbQueryContext context) : base(context)
        {
        }

        protected override ImmutableList<SharedTimeEntryInvitation> ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Include eager-loads the related rows together with each invitation, so they are
            // populated when each entity is mapped. The two Where calls act as a single combined
            // condition.
            return db.SharedTimeEntryInvitations
                     .Include(i => i.Workspace)
                     .Include(i => i.Project.Client)
                     .Include(i => i.Task)
                     .Include(i => i.Tags)
                     .Include(i => i.Invitees)
                     .Where(i => i.Status == 0 && !i.ReferencesUnknownUsers)
                     .Where(i => i.Duration != null)
                     .ProjectToImmutableList<Entities.TimeEntriesSharing.SharedTimeEntryInvitation, SharedTimeEntryInvitation>();
        }
    }
}
