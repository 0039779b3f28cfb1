/*
 * Inserts the single local user row built from a DTO and returns it as the shared model, but
 * refuses when any user row already exists.
 */
using System;
using System.Linq;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class CreateUserQuery : DbQuery<User>
    {
        private readonly CreateUserDto user;

        public CreateUserQuery(DbQueryContext context, CreateUserDto user) : base(context)
        {
            this.user = user;
        }

        protected override User ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Any existing row aborts the insert before anything is added, so this query never
            // creates a second user.
            if (db.Users.Any())
                throw new InvalidOperationException("The application allows only one user.");

            var dbUser = user.ProjectTo<Entities.User>();

            db.Users.Add(dbUser);
            db.SaveChanges();

            return dbUser.ProjectTo<User>();
        }
    }
}
