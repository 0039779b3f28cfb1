/*
 * Emits the full stored project list, reading it once at the start and again after each project
 * change reported by the notification service. The stream is built in ExecuteCached and given to
 * the cached base class along with the shared state slot.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Storage.Queries;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Core.Interactors
{
    internal class ObserveProjectsInteractor : CachedObservableInteractor<ImmutableList<Project>>
    {
        private readonly IDataChangeNotificationService notificationService;
        private readonly IDatabaseQueryFactory databaseQueryFactory;

        public ObserveProjectsInteractor(ILog log,
            ISharedInteractorState<IObservable<ImmutableList<Project>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.notificationService = notificationService;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        private IObservable<ImmutableList<Project>> getProjects()
            => databaseQueryFactory.Projects.Get().Execute().ToObservable();

        /// <summary>
        /// StartWith(Unit.Default) makes the first read happen without waiting for a change. Every
        /// later notification maps to a fresh Projects.Get query through the Switch overload, and
        /// ShareReplay(1) wraps the result.
        /// </summary>
        protected override IObservable<ImmutableList<Project>> ExecuteCached()
        => notificationService.Projects
            .StartWith(Unit.Default)
            .Switch(_ => getProjects())
            .ShareReplay(1);
    }
}
