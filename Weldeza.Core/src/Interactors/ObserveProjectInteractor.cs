/*
 * Emits the project whose id getProjectId currently returns, reading it again from the database
 * each time the notification service reports project changes. A missing id produces a null project
 * rather than an error.
 */
using System;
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
    internal class ObserveProjectInteractor : InteractorBase<IObservable<Project>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IDataChangeNotificationService notificationService;

        /// <summary>
        /// Called on every reread rather than once, so a changed id is picked up at the next
        /// project change.
        /// </summary>
        private readonly Func<long?> getProjectId;

        public ObserveProjectInteractor(
            ILog log,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService,
            Func<long?> getProjectId)
            : base(log)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;

            this.getProjectId = getProjectId;
        }

        private IObservable<Project> getProject()
        {
            var projectId = getProjectId();
            if (!projectId.HasValue) return Observable.Return<Project>(null);

            return databaseQueryFactory
                .Entities
                .GetById<Project>(projectId.Value)
                .Execute()
                .ToObservable();
        }

        /// <summary>
        /// StartWith(Unit.Default) triggers the first read at once, before any change is reported.
        /// After that, each signal maps to a new read through the Switch overload, and the whole
        /// stream is wrapped in ShareReplay(1).
        /// </summary>
        protected override IObservable<Project> ExecuteInteractor()
            => notificationService.Projects
                .StartWith(Unit.Default)
                .Switch(_ => getProject())
                .ShareReplay(1);
    }
}
