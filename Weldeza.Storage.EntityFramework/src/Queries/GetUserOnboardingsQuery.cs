/*
 * Returns every onboarding record stored for one user server ID, across all flow types, as an
 * immutable list of shared models.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetUserOnboardingsQuery : DbQuery<ImmutableList<UserOnboarding>>
    {
        private readonly long userServerId;

        public GetUserOnboardingsQuery(DbQueryContext context, long userServerId)
            : base(context)
        {
            this.userServerId = userServerId;
        }

        protected override ImmutableList<UserOnboarding> ExecuteQuery()
        {
            using var db = CreateDbContext();
            // Only the server ID is filtered on, so each flow type the user has a row for appears
            // in the result.
            return db.UserOnboarding
                     .Where(uo => uo.UserServerId == userServerId)
                     .ProjectToImmutableList<Entities.UserOnboarding, UserOnboarding>();
        }
    }
}
