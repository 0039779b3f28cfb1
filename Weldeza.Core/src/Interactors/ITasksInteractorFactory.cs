/*
 * Declares an interactor that fetches one task by id.
 */
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    public interface ITasksInteractorFactory
    {
        /// <summary>
        /// Shared.Models.Task is qualified to tell it apart from System.Threading.Tasks.Task.
        /// </summary>
        IInteractor<Task<Shared.Models.Task>> GetById(long id, EntityIdType type = EntityIdType.Local);
    }
}
