/*
 * Immutable analytics event record that carries the DesktopShortcutType of the created shortcut.
 */
using Weldeza.Shared;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events
{
    public sealed record DesktopShortcutCreated(DesktopShortcutType Type) : IAnalyticsEvent;
}
