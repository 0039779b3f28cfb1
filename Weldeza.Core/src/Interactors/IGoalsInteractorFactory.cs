/*
 * Goal interactors: observe all goals, create or update from DTOs, delete several ids (local by
 * default), and acknowledge one achieved goal by its id.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors;

public interface IGoalsInteractorFactory
{
    IInteractor<IObservable<ImmutableList<Goal>>> ObserveGoals();
    IInteractor<Task<Goal>> Create(CreateGoalDto goalDto);
    IInteractor<Task<Goal>> Update(UpdateGoalDto goalDto);
    IInteractor<Task> Delete(long[] ids, EntityIdType idType = EntityIdType.Local);
    IInteractor<Task> AcknowledgeAchievedGoal(long goalId);
}
