/*
 * Emits the stored calendar time-entry suggestion responses. The notification stream for those
 * responses drives a fresh database load for each signal. The resulting lists are shared through
 * ShareReplay.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Weldeza.Core.Extensions;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Shared.Models.Services;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.TimeEntries
{
    internal class ObserveCalendarTimeEntrySuggestionResponseInteractor : CachedObservableInteractor<ImmutableList<CalendarTimeEntrySuggestionResponse>>
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IDataChangeNotificationService notificationService;

        public ObserveCalendarTimeEntrySuggestionResponseInteractor(
            ILog log,
            ISharedInteractorState<IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>>> state,
            IDatabaseQueryFactory databaseQueryFactory,
            IDataChangeNotificationService notificationService)
            : base(log, state)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.notificationService = notificationService;
        }

        private IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>> getSuggestions() =>
            databaseQueryFactory.TimeEntrySuggestions.GetCalendarSuggestionResponses().Execute().ToObservable();

        /// <summary>
        /// Each notification is mapped to a new database query through Switch. Under Switch
        /// semantics, a query still running when a newer notification arrives has its result
        /// ignored, so only the latest load emits.
        /// </summary>
        protected override IObservable<ImmutableList<CalendarTimeEntrySuggestionResponse>> ExecuteCached()
            => notificationService.CalendarTimeEntrySuggestionResponses
            .StartImmediately()
            .Switch(_ => getSuggestions())
            .ShareReplay();
    }
}
