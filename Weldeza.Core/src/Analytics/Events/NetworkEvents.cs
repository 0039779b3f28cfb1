using System.Net;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

/// <summary>
/// The request could not reach the server; Exception holds the exception's text.
/// </summary>
public sealed record OfflineModeDetectedEvent(string Exception) : IAnalyticsEvent;

public sealed record AccessTokenRefreshedEvent() : IAnalyticsEvent;

/// <summary>
/// A request was rejected and no refresh token was stored to renew the access token.
/// </summary>
public sealed record RefreshTokenMissingEvent(string Endpoint) : IAnalyticsEvent;

public sealed record RefreshTokenInvalidResponseEvent(string Endpoint, HttpStatusCode StatusCode) : IAnalyticsEvent;

public sealed record AuthenticationFailedEvent(AuthenticationFailedEventType Type) : IAnalyticsEvent;

public sealed record ExternalLinkFollowedEvent(ExternalLinkElement Element) : IAnalyticsEvent;

public sealed record ExperimentViewedEvent(string Key, string Value) : IAnalyticsEvent;
