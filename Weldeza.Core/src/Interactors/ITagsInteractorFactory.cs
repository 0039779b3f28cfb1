/*
 * Declares interactors for creating, fetching and observing tags. GetById and GetAllInWorkspace
 * treat the id as local unless the caller passes another EntityIdType.
 */
using System;
using Weldeza.Shared;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    public interface ITagsInteractorFactory
    {
        IInteractor<Task<Tag>> Create(CreateTagDto tagDto);
        IInteractor<Task<Tag>> GetOrCreate(CreateTagDto tagDto);
        IInteractor<Task<Tag>> GetById(long id, EntityIdType type = EntityIdType.Local);
        /// <summary>
        /// Takes an array of ids and yields their tags as one immutable list.
        /// </summary>
        IInteractor<Task<ImmutableList<Tag>>> GetMultipleByIds(long[] ids);
        IInteractor<Task<ImmutableList<Tag>>> GetAllInWorkspace(long workspaceId, EntityIdType type = EntityIdType.Local);
        IInteractor<IObservable<ImmutableList<Tag>>> ObserveTags();
    }
}
