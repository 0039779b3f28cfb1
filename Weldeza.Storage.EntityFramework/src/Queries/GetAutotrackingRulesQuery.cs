/*
 * Loads every stored autotracking rule through a database context that is disposed once the
 * synchronous query returns. The base class method does the loading and the mapping.
 */
using System.Collections.Immutable;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetAutotrackingRulesQuery : RetrieveAutotrackingRulesFromDatabaseQuery
    {
        public GetAutotrackingRulesQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override ImmutableList<AutotrackingRule> ExecuteQuery()
        {
            using var db = CreateDbContext();
            return RetrieveRulesFromDatabase(db);
        }
    }
}
