/*
 * Query factory for timeline events. It creates one from a DTO, reads those within a from–to range
 * or all of them, and deletes either the old events or every event.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface ITimelineEventsDatabaseQueryFactory
    {
        IQuery<Task<TimelineEvent>> Create(CreateTimelineEventDto dto);
        IQuery<Task<IEnumerable<TimelineEvent>>> Get(DateTimeOffset from, DateTimeOffset to);
        IQuery<Task<IEnumerable<TimelineEvent>>> GetAll();
        IQuery<Task<Unit>> DeleteOld();
        IQuery<Task<Unit>> DeleteAll();
    }
}
