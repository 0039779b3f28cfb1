/*
 * Creates a client from a DTO. It awaits a database insert built from the DTO's name and workspace
 * local id. It then sends an analytics event carrying the DTO's creation origin and action, and
 * asks the sync manager for a full sync tagged as a data change. The created client is the task's
 * result.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    internal class CreateClientInteractor : InteractorBase<Task<Client>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly CreateClientDto clientDto;

        public CreateClientInteractor(ILog log, IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService, ISyncManager syncManager, CreateClientDto clientDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.clientDto = clientDto;
        }

        protected override async Task<Client> ExecuteInteractor()
        {
            // Awaited first, so tracking and syncing only happen once the insert succeeds; if it
            // fails, the exception ends the task and skips both.
            var client = await databaseQueryFactory.Clients.Create(clientDto.Name, clientDto.WorkspaceLocalId).Execute();

            analyticsService.Track(new ClientCreatedEvent(clientDto.EntityCreationOrigin, clientDto.EntityCreationAction));
            syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return client;
        }
    }
}
