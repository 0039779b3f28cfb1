/*
 * Upserts a user's onboarding progress for one flow. It finds the row by user server ID and flow,
 * creates the row when it is missing or otherwise moves its last finished step, and saves. A
 * DbUpdateException from this work is caught and reported as an analytics event instead of
 * propagating, so callers still get Unit in that case.
 */
using System.Linq;
using System.Reactive;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class UpdateUserOnboardingQuery : DbQuery<Unit>
    {
        private readonly UserOnboarding onboarding;
        private readonly IAnalyticsService analyticsService;

        public UpdateUserOnboardingQuery(
            DbQueryContext context,
            UserOnboarding onboarding,
            IAnalyticsService analyticsService)
            : base(context)
        {
            this.onboarding = onboarding;
            this.analyticsService = analyticsService;
        }

        protected override Unit ExecuteQuery()
        {
            try
            {
                using var db = CreateDbContext();
                var onboardingEntity = db.UserOnboarding
                    .FirstOrDefault(o => o.UserServerId == onboarding.UserServerId && o.Flow == onboarding.Flow);

                if (onboardingEntity == null)
                {
                    onboardingEntity = new Entities.UserOnboarding(onboarding);
                    db.UserOnboarding.Add(onboardingEntity);
                }
                else
                {
                    // An existing row only gets its step sequence updated; no other field of the
                    // passed model is copied onto it.
                    onboardingEntity.LastFinishedStep = onboarding.LastFinishedStep.Sequence;
                }

                db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // Exceptions of any other type are not caught here and still reach the caller.
                analyticsService.Track(new UpdateUserOnboardingFailedEvent(onboarding.Flow, onboarding.LastFinishedStep));
            }

            return Unit.Default;
        }
    }
}
