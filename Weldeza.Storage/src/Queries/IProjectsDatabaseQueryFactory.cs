/*
 * Query factory for projects. Create and update yield a Result holding a project or a
 * ProjectSaveFailure, Archive yields a plain Task, and TogglePin and HasTasks each yield a bool
 * for a project id.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface IProjectsDatabaseQueryFactory
    {
        IQuery<Task<ImmutableList<Project>>> Get();
        IQuery<Task<Result<Project, ProjectSaveFailure>>> Create(CreateProjectDto project);
        IQuery<Task<Result<Project, ProjectSaveFailure>>> Update(UpdateProjectDto projectDto);
        IQuery<Task> Archive(long projectId);
        IQuery<Task<bool>> TogglePin(long projectId);
        IQuery<Task<bool>> HasTasks(long projectId);
    }
}
