/*
 * Storage form of a user's onboarding progress: the user's server id, the flow, and the last
 * finished step stored as that step's Sequence number.
 */
using Weldeza.Shared.Models.Onboarding;

namespace Weldeza.Storage.EntityFramework.Entities
{
    internal class UserOnboarding
    {
        public long UserServerId { get; set; }
        public OnboardingFlowType Flow { get; set; }
        public int LastFinishedStep { get; set; }

        public UserOnboarding()
        {
        }
        
        /// <summary>
        /// Copies the shared model and flattens LastFinishedStep into its integer Sequence.
        /// </summary>
        public UserOnboarding(Shared.Models.Onboarding.UserOnboarding userOnboarding)
        {
            UserServerId = userOnboarding.UserServerId;
            Flow = userOnboarding.Flow;
            LastFinishedStep = userOnboarding.LastFinishedStep.Sequence;
        }
    }
}
