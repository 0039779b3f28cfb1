/*
 * Applies one pull response to the local database. The constructor checks and stores its inputs.
 * ExecuteQuery opens a new database context, builds a transient-entity cache and a
 * PullResponseProcessor over it, and hands the response to the processor. The query returns Unit,
 * because it is run only for its effect on the database.
 */
using Weldeza.Shared;
using Weldeza.Shared.Models.Sync;
using Unit = System.Reactive.Unit;

namespace Weldeza.Storage.EntityFramework.Queries.Sync
{
    internal class ProcessPullResultQuery : DbQuery<Unit>
    {
        private readonly CurrentTimeProvider getCurrentTime;
        private readonly ISyncPullResponse response;
        private readonly ISyncPullResponse.Origin origin;

        public ProcessPullResultQuery(
            DbQueryContext context,
            CurrentTimeProvider currentTimeProvider,
            ISyncPullResponse response,
            ISyncPullResponse.Origin origin) : base(context)
        {
            Ensure.Argument.IsNotNull(context, nameof(context));
            Ensure.Argument.IsNotNull(response, nameof(response));
            Ensure.Argument.IsNotNull(currentTimeProvider, nameof(currentTimeProvider));

            this.response = response;
            this.getCurrentTime = currentTimeProvider;
            this.origin = origin;
        }

        protected override Unit ExecuteQuery()
        {
            // The context is disposed once Process returns, so the cache and processor built on it
            // must not be kept beyond this call.
            using (var database = CreateDbContext())
            {
                var transientCache = new SyncTransientEntitiesCache(database);
                var processor = new PullResponseProcessor(database, transientCache, getCurrentTime, origin);
                processor.Process(response);
                return Unit.Default;
            }
        }
    }
}
