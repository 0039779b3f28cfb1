/*
 * Analytics event carrying a time tracking intent value from welcome onboarding.
 */
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Analytics.Events;

public sealed record WelcomeOnboardingTimeTrackingIntentEvent(TimeTrackingIntent TimeTrackingIntent) : IAnalyticsEvent;
