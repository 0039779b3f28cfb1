/*
 * Query factory for goals: list, create, update, and acknowledge an achieved goal by id. The last
 * yields a plain Task with no value.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries;

public interface IGoalsDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<Goal>>> Get();
    IQuery<Task<Goal>> Create(CreateGoalDto goalDto);
    IQuery<Task<Goal>> Update(UpdateGoalDto goalDto);
    IQuery<Task> AcknowledgeAchievedGoal(long goalId);
}
