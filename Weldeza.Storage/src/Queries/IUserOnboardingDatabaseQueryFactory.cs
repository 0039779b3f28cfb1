/*
 * Query factory for onboarding state per user. It reads all entries for a user id or the entry for
 * one flow type, and updates a single entry.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Storage.Queries;

public interface IUserOnboardingDatabaseQueryFactory
{
    IQuery<Task<ImmutableList<UserOnboarding>>> GetUserOnboardings(long userId);
    IQuery<Task<UserOnboarding>> GetUserOnboardingForFlow(long userId, OnboardingFlowType flowType);
    IQuery<Task<Unit>> UpdateUserOnboarding(UserOnboarding userOnboarding);
}
