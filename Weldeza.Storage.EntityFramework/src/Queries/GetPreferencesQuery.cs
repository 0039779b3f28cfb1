/*
 * Reads the single stored preferences row and maps it to the Preferences model, falling back to
 * the mapped defaults when no row exists.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    using DatabasePreferences = Entities.Preferences;
    internal sealed class GetPreferencesQuery : DbQuery<Preferences>
    {
        public GetPreferencesQuery(DbQueryContext context)
            : base(context)
        {
        }

        protected override Preferences ExecuteQuery()
        {
            using (var db = CreateDbContext())
            {
                // SingleOrDefault throws if more than one row exists, and Execute wraps that as
                // DatabaseQueryException.
                return db.Preferences.SingleOrDefault()?.ProjectTo<Preferences>()
                    ?? DatabasePreferences.Default.ProjectTo<Preferences>();
            }
        }
    }
}
