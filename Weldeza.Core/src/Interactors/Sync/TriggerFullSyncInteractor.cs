/*
 * Returns one observable that first relays the forced full sync and then the external calendar
 * pull, so a subscriber sees both steps in order and completes only after both finish. Concat
 * subscribes to the second step only after the first completes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Sync;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors.Sync
{
    /// <summary>
    /// A manual sync: a forced full sync, and after it completes, a pull of external calendars.
    /// </summary>
    internal class TriggerFullSyncInteractor : InteractorBase<IObservable<Unit>>
    {
        private readonly ISyncManager syncManager;
        private readonly IInteractorFactory interactorFactory;
        
        public TriggerFullSyncInteractor(
            ILog log,
            ISyncManager syncManager,
            IInteractorFactory interactorFactory)
            : base(log)
        {
            Ensure.Argument.IsNotNull(syncManager, nameof(syncManager));
            Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));

            this.syncManager = syncManager;
            this.interactorFactory = interactorFactory;
        }

        /// <summary>
        /// Defer keeps pullExternalCalendars from running, and its task from starting, when this
        /// observable is built. The pull starts only when Concat subscribes after the sync
        /// completes, and never starts if the sync errors.
        /// </summary>
        protected override IObservable<Unit> ExecuteInteractor()
            => syncManager.ForceFullSync(SyncRequestOrigin.Manual).SelectValue(Unit.Default)
                .Concat(Observable.Defer(() => pullExternalCalendars()));

        private IObservable<Unit> pullExternalCalendars()
            => interactorFactory.ExternalCalendar
                .PullExternalCalendars(true).Execute()
                .ToObservable();
    }
}
