/*
 * Emits whether the workspace with the given local id hides start and end times. It reloads that
 * workspace on subscription and after every workspace change notification. A missing workspace
 * yields false.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Storage;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors.Workspaces
{
    internal sealed class ObserveHideStartAndEndTimesPreferenceInteractor : CachedObservableInteractor<bool>
    {
        private readonly long workspaceId;

        private readonly IDatabaseQueryFactory databaseQueryFactory;

        private readonly IDataChangeNotificationService dataChangeNotificationService;

        public ObserveHideStartAndEndTimesPreferenceInteractor(
            long workspaceId,
            ILog log,
            ISharedInteractorState<IObservable<bool>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService dataChangeNotificationService)
            : base(log, state)
        {
            this.workspaceId = workspaceId;
            this.databaseQueryFactory = databaseQueryFactory;
            this.dataChangeNotificationService = dataChangeNotificationService;
        }

        protected override IObservable<bool> ExecuteCached()
        {
            // StartWith gives an initial load without waiting for a change. Each signal is
            // replaced by the fixed workspaceId and sent through Switch, so a lookup superseded by
            // a newer change is ignored.
            var workspaceObservable = dataChangeNotificationService.Workspaces
                .StartWith(Unit.Default)
                .SelectValue(workspaceId)
                .Switch(getWorkspace);

            // A workspace that is not found maps to false rather than ending the stream or
            // emitting null.
            return workspaceObservable
                .Select((Workspace w) => w?.HideStartEndTimes ?? false);
        }

        /// <summary>
        /// EntityIdType.Local means workspaceId is matched against local ids, not server ids.
        /// </summary>
        private IObservable<Workspace> getWorkspace(long id)
            => databaseQueryFactory.Entities.GetById<Workspace>(id, EntityIdType.Local).Execute().ToObservable();
    }
}
