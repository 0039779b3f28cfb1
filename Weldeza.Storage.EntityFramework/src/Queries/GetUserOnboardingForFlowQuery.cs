/*
 * Returns the onboarding record for one user server ID and one flow type, or null when no row
 * matches.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models.Onboarding;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class GetUserOnboardingForFlowQuery : DbQuery<UserOnboarding>
    {
        private readonly long userServerId;
        private readonly OnboardingFlowType flowType;

        public GetUserOnboardingForFlowQuery(DbQueryContext context, long userServerId, OnboardingFlowType flowType)
            : base(context)
        {
            this.userServerId = userServerId;
            this.flowType = flowType;
        }

        protected override UserOnboarding ExecuteQuery()
        {
            using var db = CreateDbContext();

            // Rows matching both keys are mapped into an immutable list first, and SingleOrDefault
            // then picks from it. No match gives null, one match gives that record, and two or
            // more matches throw InvalidOperationException.
            return db.UserOnboarding
                     .Where(uo => uo.UserServerId == userServerId && uo.Flow == flowType)
                     .ProjectToImmutableList<Entities.UserOnboarding, UserOnboarding>()
                     .SingleOrDefault();
        }
    }
}
