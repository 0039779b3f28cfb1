/*
 * Reads the single local user, with its default workspace loaded, as the shared model. No row
 * gives null and several rows throw.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetUserQuery : DbQuery<User>
    {
        public GetUserQuery(DbQueryContext context) : base(context)
        {
        }

        protected override User ExecuteQuery()
        {
            using var db = CreateDbContext();
            return db.Users.Include(u => u.DefaultWorkspace).SingleOrDefault()?.ProjectTo<User>();
        }
    }
}
