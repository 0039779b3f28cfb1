/*
 * Creates a tag from the DTO's name and workspace local id, then tracks a TagCreatedEvent with the
 * DTO's creation origin and action.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Analytics.Events;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    internal class CreateTagInteractor : InteractorBase<Task<Tag>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAnalyticsService analyticsService;

        private readonly CreateTagDto tagDto;
            
        public CreateTagInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IAnalyticsService analyticsService,
            CreateTagDto tagDto)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.analyticsService = analyticsService;
            
            this.tagDto = tagDto;
        }

        /// <summary>
        /// No sync is requested here; the tag is only written through the storage query.
        /// </summary>
        protected override async Task<Tag> ExecuteInteractor()
        {
            var tag = await databaseQueryFactory.Tags.Create(tagDto.Name, tagDto.WorkspaceLocalId).Execute();
            
            // The event is tracked whatever the query returned, including a null tag. A query that
            // throws skips it, because the exception leaves the method before this line.
            analyticsService.Track(new TagCreatedEvent(tagDto.EntityCreationOrigin, tagDto.EntityCreationAction));

            return tag;
        }
    }
}
