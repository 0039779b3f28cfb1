/*
 * Writes one timeline event, described by a creation DTO, to the local database and returns the
 * created TimelineEvent.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimelineEvents
{
    public class CreateTimelineEventInteractor : InteractorBase<Task<TimelineEvent>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly CreateTimelineEventDto timelineEvent;

        public CreateTimelineEventInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            CreateTimelineEventDto timelineEvent)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.timelineEvent = timelineEvent;
        }

        /// <summary>
        /// There is no catch here, so a failure in the create query reaches the caller through the
        /// returned task.
        /// </summary>
        protected override async Task<TimelineEvent> ExecuteInteractor()
        {
            return await databaseQueryFactory.TimelineEvents.Create(timelineEvent).Execute();
        }
    }
}
