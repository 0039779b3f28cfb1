/*
 * Supplies an observable list of shared time entry invitations, rebuilt from the database whenever
 * the notification service signals a change to them. Each signal is mapped to a fresh run of the
 * invitations query, which is turned from a Task into an observable. The mapping goes through
 * Switch, so only the latest query's result is followed.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors.TimeEntries
{
    internal class ObserveSharedTimeEntryInvitationsInteractor : CachedObservableInteractor<ImmutableList<SharedTimeEntryInvitation>>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveSharedTimeEntryInvitationsInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<SharedTimeEntryInvitation>>> state,
            IDataChangeNotificationService notificationService,
            IDatabaseQueryFactory databaseQueryFactory)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;
        }

        /// <summary>
        /// Each call runs the query anew; nothing is kept at this level between signals.
        /// </summary>
        private IObservable<ImmutableList<SharedTimeEntryInvitation>> getInvitations()
            => databaseQueryFactory.TimeEntrySuggestions.GetSharedTimeEntryInvitations().Execute().ToObservable();

        protected override IObservable<ImmutableList<SharedTimeEntryInvitation>> ExecuteCached()
            => notificationService.SharedTimeEntryInvitations
                .StartImmediately()
                .Switch(_ => getInvitations())
                .ShareReplay(1);
    }
}
