/*
 * Returns the tag with the DTO's name in the DTO's workspace, creating one only when none exists.
 * Both the lookup and the creation run through interactors from the tags factory, so what creation
 * does is decided by that factory's Create.
 */
using System.Linq;
using System.Threading.Tasks;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    public class GetOrCreateTagInteractor : InteractorBase<Task<Tag>>
    {
        private readonly ITagsInteractorFactory tagsInteractorFactory;

        private readonly CreateTagDto tagDto;

        public GetOrCreateTagInteractor(
            ILog log,
            ITagsInteractorFactory tagsInteractorFactory,
            CreateTagDto tagDto)
            : base(log)
        {
            this.tagsInteractorFactory = tagsInteractorFactory;

            this.tagDto = tagDto;
        }

        protected override async Task<Tag> ExecuteInteractor()
        {
            var tags = await tagsInteractorFactory.GetAllInWorkspace(tagDto.WorkspaceLocalId).Execute();
            // Names are compared with string ==, an exact, case-sensitive ordinal match, so "Work"
            // does not find "work" and a new tag is created. If several tags share the name, the
            // first in the list wins.
            var tag = tags.Where(existingTag => existingTag.Name == tagDto.Name).FirstOrDefault();

            if (tag != null) return tag;

            return await tagsInteractorFactory.Create(tagDto).Execute();
        }
    }
}
