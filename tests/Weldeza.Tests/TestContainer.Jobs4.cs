using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Services.Onboarding;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What jobs 42-54 need of the test container beyond the shared part.
        /// </summary>
        internal sealed partial class TestContainer : IDependencyContainer
        {
            /// <summary>
            /// The onboarding hints, as the Windows container gives them.
            /// </summary>
            protected override IOnboardingService CreateOnboardingService()
                => new OnboardingService(InteractorFactory, AnalyticsService, DatabaseQueryFactory, TimeService, SchedulerProvider);
        }
    }
}
