using System.Threading.Tasks;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    /// <summary>
    /// Builds one batched push request from all pending local changes and marks what it holds as
    /// syncing, in the one query that reads them, so an edit made meanwhile is either in the
    /// request or stays pending.
    /// </summary>
    public class PreparePushRequestInteractor : InteractorBase<Task<Request>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly string userAgent;

        public PreparePushRequestInteractor(ILog log, string userAgent, IDatabaseQueryFactory databaseQueryFactory) : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.userAgent = userAgent;
        }

        protected override Task<Request> ExecuteInteractor()
            => databaseQueryFactory.Sync.MarkEntitiesAsSyncing(build).Execute();

        private Request build(PushRequestEntities data)
        {
            var builder = new PushRequestBuilder(userAgent);

            // The query hands every pending group in one result. The builder calls below read only
            // this result.

            // Creations are added containers first: workspaces, clients and projects, then tasks,
            // tags and time entries.
            builder.CreateWorkspaces(data.CreatedWorkspaces);
            builder.CreateClients(data.CreatedClients);

            builder.CreateProjects(data.Projects.Created);
            builder.UpdateProjects(data.Projects.Updated);

            builder.CreateTasks(data.CreatedTasks);

            builder.CreateTags(data.CreatedTags);

            builder.CreateFavorites(data.Favorites.Created);
            builder.DeleteFavorites(data.Favorites.Deleted);

            builder.CreateTimeEntries(data.TimeEntries.Created);
            builder.UpdateTimeEntries(data.TimeEntries.Updated);
            builder.DeleteTimeEntries(data.TimeEntries.Deleted);

            builder.CreateGoals(data.Goals.Created);
            builder.UpdateGoals(data.Goals.Updated);
            builder.DeleteGoals(data.Goals.Deleted);

            builder.ResolveSharedTimeEntryInvitations(data.ResolvedSharedTimeEntriesInvitations);

            builder.UpdateProjectPins(data.UpdatedProjectPins);

            builder.UpdatePreferences(data.Preferences);

            return builder.Build();
        }
    }
}
