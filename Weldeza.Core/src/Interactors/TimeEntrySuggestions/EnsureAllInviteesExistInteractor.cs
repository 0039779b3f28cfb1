/*
 * Resolves references to unknown users. It asks the database which workspaces hold entities
 * referencing users it does not know, and fetches the users and groups of each such workspace one
 * at a time. It then has the database update the unknown-user references in time entries and
 * invitations for those same workspaces.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimeEntrySuggestions
{
    internal class EnsureAllInviteesExistInteractor : InteractorBase<Task>
    {
        private readonly IInteractorFactory interactorFactory;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public EnsureAllInviteesExistInteractor(ILog log, IInteractorFactory interactorFactory, IDatabaseQueryFactory databaseQueryFactory)
            : base(log)
        {
            this.interactorFactory = interactorFactory;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        protected override async Task ExecuteInteractor()
        {
            var workspacesContainingUnknownUsersInList = await databaseQueryFactory.TimeEntrySharing.GetIdsOfWorkspacesContainingEntitiesReferencingUnknownUsers().Execute();

            // Each fetch is awaited before the next starts; if one throws, the remaining
            // workspaces and the reference update are skipped.
            foreach (var workspaceId in workspacesContainingUnknownUsersInList)
                await interactorFactory.Workspaces.GetUsersAndGroupsInWorkspace(workspaceId).Execute();

            await updateReferencesUnknownUsersInInvitations(workspacesContainingUnknownUsersInList);
        }

        private async Task updateReferencesUnknownUsersInInvitations(System.Collections.Generic.IEnumerable<long> workspacesIds)
        {
            await databaseQueryFactory.TimeEntrySharing.UpdateReferencesUnknownUsersInTimeEntriesAndInvitations(workspacesIds).Execute();
        }
    }
}
