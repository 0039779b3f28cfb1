/*
 * Analytics event with no payload, marking welcome onboarding as finished.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record WelcomeOnboardingFinishedEvent : IAnalyticsEvent;
