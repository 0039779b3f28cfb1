/*
 * Shared base for the queries: it takes the context creator and log from DbQueryContext and writes
 * start and failure log lines tagged with the query's name.
 */
using System;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal abstract class DbQueryBase<T> : Storage.Queries.IQuery<T>
    {
        private readonly string queryName;

        protected WeldezaDatabase.DbContextCreator CreateDbContext { get; }

        protected ILog Log { get; private set; }

        public DbQueryBase(DbQueryContext queryContext)
        {
            CreateDbContext = queryContext.CreateContext;
            Log = queryContext.Log;

            // Computed once here so every log line reuses the same name.
            queryName = this.GetExpandedGenericTypeName();
        }

        public abstract T Execute();

        protected void LogQuery()
        {
            Log.Info("EXEC-DBQ " + queryName);
        }

        protected void LogQueryError(Exception exception)
        {
            // The header and the exception are written as two separate log entries.
            Log.Error("ERR-DBQ: " + queryName + ":");
            Log.Error(exception);
        }

        protected static string GetStackTrace()
        {
            var stackTrace = "";
            return stackTrace;
        }
    }
}
