using System.Threading.Tasks;
using Weldeza.Networking.Sync.Push;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    /// <summary>
    /// Builds one batched push request from all pending local changes.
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

        protected override async Task<Request> ExecuteInteractor()
        {
            var builder = new PushRequestBuilder(userAgent);

            // One query returns every pending group. The builder calls below read only this
            // result.
            PushRequestEntities data = await databaseQueryFactory.Sync.PreparePushRequestEntities().Execute();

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
