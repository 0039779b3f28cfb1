/*
 * Declares the interactors that read, create, update, archive, pin and observe projects, each
 * returned as an IInteractor wrapping a Task or observable. Create and Update deliver a Result
 * that holds either the saved Project or a ProjectSaveFailure.
 */
using System;
using Weldeza.Shared;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    public interface IProjectsInteractorFactory
    {
        IInteractor<Task<Project>> GetById(long id, EntityIdType type = EntityIdType.Local);
        IInteractor<Task<ImmutableList<Project>>> GetAllInWorkspace(long workspaceId, EntityIdType type = EntityIdType.Local);
        IInteractor<Task<Result<Project, ProjectSaveFailure>>> Create(CreateProjectDto project);
        IInteractor<Task<Result<Project, ProjectSaveFailure>>> Update(UpdateProjectDto projectDto);
        IInteractor<Task> Archive(long projectId);
        IInteractor<Task> TogglePin(long projectId);
        /// <summary>
        /// Takes a function returning a nullable long, not a fixed id, to obtain the project id.
        /// </summary>
        IInteractor<IObservable<Project>> ObserveProject(Func<long?> getProjectId);
        IInteractor<IObservable<ImmutableList<Project>>> ObserveProjects();
        IInteractor<Task<bool>> HasTasks(long projectId);
    }
}
