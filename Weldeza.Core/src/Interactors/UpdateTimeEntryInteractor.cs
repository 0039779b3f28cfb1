using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Services.SetupAssistant;
using Weldeza.Core.Sync;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors
{
    /// <summary>
    /// Saves the changes of one entry. The entry is pushed with the next sync; forceSync asks for
    /// that sync at once.
    /// </summary>
    internal sealed class UpdateTimeEntryInteractor : InteractorBase<Task<TimeEntry>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly ISyncManager syncManager;
        private readonly IAnalyticsService analyticsService;
        private readonly ISetupAssistantService setupAssistantService;
        private readonly UpdateTimeEntryDto timeEntryDto;
        private readonly TimeEntryChangeOrigin origin;
        private readonly TimeEntryChangeElement element;
        private readonly TimeEntryMode mode;
        private readonly bool forceSync;

        public UpdateTimeEntryInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            ISyncManager syncManager,
            IAnalyticsService analyticsService,
            ISetupAssistantService setupAssistantService,
            UpdateTimeEntryDto timeEntryDto,
            TimeEntryChangeOrigin origin,
            TimeEntryChangeElement element,
            TimeEntryMode mode,
            bool forceSync)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.syncManager = syncManager;
            this.analyticsService = analyticsService;
            this.setupAssistantService = setupAssistantService;
            this.timeEntryDto = timeEntryDto;
            this.origin = origin;
            this.element = element;
            this.mode = mode;
            this.forceSync = forceSync;
        }

        protected override async Task<TimeEntry> ExecuteInteractor()
        {
            // The result may be null. The event and the caller then get null values.
            var timeEntry = await databaseQueryFactory.TimeEntries.Update(timeEntryDto).Execute();

            // Tracked for every change, including pomodoro and autotracking ones.
            analyticsService.Track(new UpdateTimeEntryEvent(
                origin,
                element,
                mode,
                IsGroup: false,
                SharedWithCount: timeEntry?.SharedWithServerUserIds?.Count));

            // Changes made by pomodoro or autotracking are not the user's own edits.
            if (origin != TimeEntryChangeOrigin.Pomodoro && origin != TimeEntryChangeOrigin.Autotracking)
                setupAssistantService.ReportTimeEntryWasManuallyEdited();

            // Without forceSync, the change waits for the next regular sync.
            if (forceSync)
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);

            return timeEntry;
        }
    }
}
