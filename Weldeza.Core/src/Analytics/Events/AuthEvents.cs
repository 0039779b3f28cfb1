/*
 * Immutable records implementing IAnalyticsEvent, each holding the data for one sign-in, sign-out
 * or local validation outcome.
 */
using Weldeza.Core.Analytics;
using Weldeza.Shared.Analytics;
namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// Carries two separate login counters, total and current-user, plus whether the email changed.
/// </summary>
public sealed record LogInEvent(AuthenticationMethod AuthenticationMethod, int TotalLoginCount, int CurrentUserLoginCount, bool EmailChanged) : IAnalyticsEvent;

public sealed record LogOutEvent(LogoutSource Source) : IAnalyticsEvent;

public sealed record AuthLocalValidationFailedEvent(AuthLocalValidationFailedEventType Type) : IAnalyticsEvent;

public sealed record NoWorkspacesEvent() : IAnalyticsEvent;
