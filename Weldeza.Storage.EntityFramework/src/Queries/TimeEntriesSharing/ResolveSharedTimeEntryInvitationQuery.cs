/*
 * Marks one shared time-entry invitation as accepted or rejected and flags it for sync. If no
 * invitation has the given id, it silently does nothing.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.TimeEntriesSharing;
using Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing;

namespace Weldeza.Storage.EntityFramework.Queries.TimeEntriesSharing
{
    internal class ResolveSharedTimeEntryInvitationQuery : DbQuery
    {
        private long id;
        private bool isAccepted;

        public ResolveSharedTimeEntryInvitationQuery(DbQueryContext context, long id, bool isAccepted)
            : base(context)
        {
            this.id = id;
            this.isAccepted = isAccepted;
        }

        protected override void ExecuteQuery()
        {
            using var db = CreateDbContext();

            // The workspace, project, task, tags and invitees are loaded along with the
            // invitation, although only Status and SyncStatus are changed here.
            var invitation = db.SharedTimeEntryInvitations
                .Include(i => i.Workspace)
                .Include(i => i.Project)
                .Include(i => i.Task)
                .Include(i => i.Tags)
                .Include(i => i.Invitees)
                .FirstOrDefault(i => i.Id == id);

            if (invitation == null)
                return;

            // SyncNeeded is set on every call, even when the invitation already had the requested
            // status.
            invitation.SyncStatus = SyncStatus.SyncNeeded;
            invitation.Status = isAccepted
                ? SharedTimeEntryInvitationStatus.Accepted
                : SharedTimeEntryInvitationStatus.Rejected;

            db.SaveChanges();
        }
    }
}
