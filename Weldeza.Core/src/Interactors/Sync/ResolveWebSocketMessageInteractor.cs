/*
 * Applies a pull response received over the web socket to the local database. Each kind of entity
 * present in the message is first completed with properties from the matching stored records, and
 * time entries are filtered to the stored user, all by changing the shared ResponseBuilder in
 * place; the builder is then built once and processed as a web socket pull result. Nothing happens
 * while a push request id is stored in app data, and failures are tagged in Error by phase before
 * being rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Networking.Sync.Pull;
using Weldeza.Shared;
using Weldeza.Shared.Analytics.Sync;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Sync
{
    internal class ResolveWebSocketMessageInteractor : InteractorBase<Task>, IErrorAwareSyncInteractor
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        /// <summary>
        /// Mutable builder that each preparation step changes in place before Build is called.
        /// </summary>
        private readonly ResponseBuilder message;
        private readonly IAppDataSource appDataSource;

        public SyncErrorType? Error { get; private set; }

        public ResolveWebSocketMessageInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ResponseBuilder message,
            IAppDataSource appDataSource)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.message = message;
            this.appDataSource = appDataSource;
        }

        protected override async Task ExecuteInteractor()
        {
            var requestId = getRequestId();
            // While a push request id is stored the message is skipped entirely; nothing in this
            // class keeps it for later.
            if (requestId != null)
                return;

            try
            {
                // The steps run in a fixed order, each awaited before the next, and each runs only
                // when its part of the message is present.
                if (message.User != null)
                    await setMissingPropertiesForUser();
                
                if (message.Workspaces.Any())
                    await setMissingPropertiesForWorkspace();
                
                if (message.Preferences != null)
                    await setMissingPropertiesForPreferences();

                if (message.Goals.Any())
                    await setMissingPropertiesForGoal();
                
                if (message.Projects.Any())
                    await setMissingPropertiesForProject();
                
                // Filtering runs last among the preparation steps and only when the message holds
                // time entries.
                if (message.TimeEntries.Any())
                    await filterTimeEntriesByUser();
            }
            catch
            {
                // Any failure while completing the message is reported as the pull start step.
                Error = SyncErrorType.ClientSyncPullStart;
                throw;
            }

            try
            {
                var response = message.Build();
                // An empty built response skips the database call entirely.
                if (response.IsEmpty) return;

                await databaseQueryFactory.Sync.ProcessPullResult(response, ISyncPullResponse.Origin.WebSocket).Execute();
            }
            catch
            {
                // Failures while building or saving are reported as a save failure.
                Error = SyncErrorType.SaveFailed;
                throw;
            }
        }

        private async Task filterTimeEntriesByUser()
        {
            var dbUser = await databaseQueryFactory.User.Get().Execute();
            // With no stored user, or no server id on it, the pattern match fails and time entries
            // are left unfiltered.
            if (dbUser?.ServerId is long userId)
                message.FilterTimeEntriesByUser(userId);
        }

        private async Task setMissingPropertiesForUser()
        {
            var dbUser = await databaseQueryFactory.User.Get().Execute();
            // A user in the message whose id differs from the stored user's server id is left as
            // received.
            if (message.User.Id != dbUser.ServerId)
                return;

            message.SetMissingPropertiesForUser(dbUser);
        }
        
        private async Task setMissingPropertiesForPreferences()
        {
            var dbPreferences = await databaseQueryFactory.Preferences.Get().Execute();
            message.SetMissingPropertiesForPreferences(dbPreferences);
        }

        private async Task setMissingPropertiesForWorkspace()
        {
            // Only ids taken from the message are looked up, as server ids, so only records
            // already stored under those ids can be returned.
            var workspacesServerIds = message.Workspaces.Select(p => p.Id).ToArray();
            var dbWorkspaces = await databaseQueryFactory.Entities.GetMultipleByIds<Workspace>(workspacesServerIds, EntityIdType.Server).Execute();
            message.SetMissingPropertiesForWorkspace(dbWorkspaces);
        }

        private async Task setMissingPropertiesForGoal()
        {
            // Same lookup pattern as for workspaces, using the goal ids carried by the message.
            var goalsServerIds = message.Goals.Select(p => p.Id).ToArray();
            var dbGoals = await databaseQueryFactory.Entities.GetMultipleByIds<Goal>(goalsServerIds, EntityIdType.Server).Execute();
            message.SetMissingPropertiesForGoal(dbGoals);
        }
        
        private async Task setMissingPropertiesForProject()
        {
            // Project ids from the message are looked up as server ids, and the stored projects
            // found are passed to the builder.
            var projectsServerIds = message.Projects.Select(p => p.Id).ToArray();
            var dbProjects = await databaseQueryFactory.Entities.GetMultipleByIds<Project>(projectsServerIds, EntityIdType.Server).Execute();
            message.SetMissingPropertiesForProjects(dbProjects);
        }

        /// <summary>
        /// Reads the same app data key that ResolveOutstandingPushRequestInteractor clears once a
        /// push is resolved.
        /// </summary>
        private Guid? getRequestId()
            => appDataSource.Get(AppDataKey.PushRequestIdentifier)?.AsNullableGuid();
    }
}
