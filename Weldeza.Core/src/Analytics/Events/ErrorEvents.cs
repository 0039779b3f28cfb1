/*
 * Two IAnalyticsEvent records; ErrorEvent holds the exception type only as a string.
 */
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record KeyboardShortcutEvent(KeyboardShortcut Shortcut) : IAnalyticsEvent;

public sealed record ErrorEvent(string ExceptionType) : IAnalyticsEvent;
