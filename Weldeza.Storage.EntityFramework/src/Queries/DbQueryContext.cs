using System.Reactive.Concurrency;
using Weldeza.Shared.Logging;

namespace Weldeza.Storage.EntityFramework.Queries
{
    /// <summary>
    /// Bundles the context factory, the scheduler queries run on, and the log, so every query is
    /// built the same way.
    /// </summary>
    public class DbQueryContext
    {
        public WeldezaDatabase.DbContextCreator CreateContext { get; }

        public IScheduler Scheduler { get; }

        public ILog Log { get; }

        /// <summary>
        /// Queries run one at a time: each reads rows, changes them and saves on a context of its
        /// own, so a sync result processed alongside a local edit would otherwise save over it.
        /// </summary>
        internal static readonly object Exclusive = new object();

        public DbQueryContext(WeldezaDatabase.DbContextCreator createContext, IScheduler scheduler, ILog log)
        {
            CreateContext = createContext;
            Scheduler = scheduler;
            Log = log;
        }
    }
}
