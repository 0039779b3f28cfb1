/*
 * Analytics event with no payload, marking welcome onboarding as started.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record WelcomeOnboardingStartedEvent : IAnalyticsEvent;
