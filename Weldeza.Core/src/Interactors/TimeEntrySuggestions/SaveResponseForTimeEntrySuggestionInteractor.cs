using System;
using System.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Core.Sync;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Sync;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimeEntrySuggestions
{
    /// <summary>
    /// Records the user's answer to a suggestion. A calendar suggestion is remembered locally so
    /// it is not offered again, and once accepted becomes an entry; a shared entry answers its
    /// invitation, which the next sync sends.
    /// </summary>
    internal sealed class SaveResponseForTimeEntrySuggestionInteractor : InteractorBase<Task>
    {
        private readonly TimeEntrySuggestion timeEntrySuggestion;
        private readonly bool isAccepted;
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly ISyncManager syncManager;

        public SaveResponseForTimeEntrySuggestionInteractor(
            TimeEntrySuggestion timeEntrySuggestion,
            bool isAccepted,
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService,
            ISyncManager syncManager)
            : base(log)
        {
            this.timeEntrySuggestion = timeEntrySuggestion;
            this.isAccepted = isAccepted;
            this.databaseQueryFactory = databaseQueryFactory;
            this.analyticsService = analyticsService;
            this.syncManager = syncManager;
        }

        protected override async Task ExecuteInteractor()
        {
            // For a shared suggestion, only the invitation answer is stored. No calendar response
            // is saved, and a full sync sends the answer.
            if (timeEntrySuggestion is SharedTimeEntrySuggestion sharedSuggestion)
            {
                await databaseQueryFactory.TimeEntrySuggestions
                    .ResolveSharedTimeEntryInvitation(sharedSuggestion.InvitationId, isAccepted)
                    .Execute();
                syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
            }
            else
            {
                // A missing duration is stored as 0.
                var response = new CalendarTimeEntrySuggestionResponse(
                    timeEntrySuggestion.Description,
                    timeEntrySuggestion.Start,
                    timeEntrySuggestion.Duration ?? 0,
                    isAccepted);
                await databaseQueryFactory.TimeEntrySuggestions.Save(response).Execute();
                if (isAccepted)
                {
                    // The duration is in seconds. A missing duration gives an entry of zero
                    // length.
                    await databaseQueryFactory.TimeEntries.Create(CreateTimeEntryDto.From(
                            timeEntrySuggestion.WorkspaceId, timeEntrySuggestion.Description, timeEntrySuggestion.Start,
                            timeEntrySuggestion.IsBillable, timeEntrySuggestion.ProjectId, timeEntrySuggestion.TaskId, timeEntrySuggestion.TagsIds,
                            duration: TimeSpan.FromSeconds(timeEntrySuggestion.Duration ?? 0)),
                        TimeEntryStartOrigin.ExternalCalendarEventSuggestion).Execute();
                    // A sync is forced only when an entry was created. A dismissed calendar
                    // suggestion stays local.
                    syncManager.ForceFullSync(SyncRequestOrigin.DataChange);
                }
            }

            // Tracked after the answer is stored, so a failure above skips the event.
            analyticsService.Track(isAccepted
                ? (IAnalyticsEvent)new TimeEntrySuggestionAcceptedEvent(timeEntrySuggestion.Source)
                : new TimeEntrySuggestionDismissedEvent(timeEntrySuggestion.Source));
        }
    }
}
