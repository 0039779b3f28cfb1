/*
 * Analytics event with no payload, marking welcome onboarding as cancelled.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record WelcomeOnboardingCancelledEvent : IAnalyticsEvent;
