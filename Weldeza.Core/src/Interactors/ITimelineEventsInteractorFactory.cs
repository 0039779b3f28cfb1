/*
 * Declares interactors that read timeline events for one date or for all dates, create an event,
 * and start periodic clean-up and upload on a given scheduler. A further interactor deletes all
 * timeline data.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    public interface ITimelineEventsInteractorFactory
    {
        IInteractor<Task<IEnumerable<TimelineEvent>>> Get(DateTime date);
        IInteractor<Task<IEnumerable<TimelineEvent>>> GetAll();

        IInteractor<Task<TimelineEvent>> Create(CreateTimelineEventDto timelineEvent);

        IInteractor<IDisposable> StartPeriodicCleanup(IScheduler scheduler);
        
        IInteractor<IDisposable> StartPeriodicUpload(IScheduler scheduler);

        /// <summary>
        /// Yields Unit on success or a DeleteAllTimelineDataFailure.
        /// </summary>
        IInteractor<Task<Result<Unit, DeleteAllTimelineDataFailure>>> DeleteAll();
    }
}
