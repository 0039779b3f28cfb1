/*
 * Emits the full stored tag list, reading it once at the start and again after each tag change
 * from the notification service. The stream is handed to the cached base class with the shared
 * state slot.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors
{
    internal class ObserveTagsInteractor : CachedObservableInteractor<ImmutableList<Tag>>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveTagsInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<Tag>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.notificationService = notificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        private IObservable<ImmutableList<Tag>> getTags()
            => databaseQueryFactory.Tags.Get().Execute().ToObservable();

        /// <summary>
        /// StartWith(Unit.Default) issues the first read immediately. Each later notification
        /// starts a new Tags.Get query through the Switch overload, and the stream is wrapped in
        /// ShareReplay(1).
        /// </summary>
        protected override IObservable<ImmutableList<Tag>> ExecuteCached()
            => notificationService.Tags
                .StartWith(Unit.Default)
                .Switch(_ => getTags())
                .ShareReplay(1);
    }
}
