/*
 * Publishes preferences as one stream that merges two sources: the stored preferences read once
 * from the database, and every change pushed by the notification service. The merged stream is
 * wrapped with ShareReplay(1) and handed to the cached base class, together with the shared state
 * slot from the constructor.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Analytics.Events;
using Weldeza.Shared;
using Weldeza.Storage.Queries;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors
{
    internal sealed class ObservePreferencesInteractor : CachedObservableInteractor<Preferences>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObservePreferencesInteractor(
            ILog log,
            ISharedInteractorState<IObservable<Preferences>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.notificationService = notificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        /// <summary>
        /// Merge passes on values from both sources as they arrive, so the stored read and the
        /// change notifications are not ordered against each other.
        /// </summary>
        protected override IObservable<Preferences> ExecuteCached()
            => Observable.Merge(
                    databaseQueryFactory.Preferences.Get().Execute().ToObservable(),
                    notificationService.Preferences)
                .ShareReplay(1);
    }
}
