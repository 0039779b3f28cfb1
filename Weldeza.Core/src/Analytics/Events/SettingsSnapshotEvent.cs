/*
 * Builds a flat analytics record of the user's current settings. It reads the preferences, two
 * local settings and the autotracking rule list, and turns compound values into strings or counts:
 * hotkeys and reminder days become text, and the reminder period and rules become numbers. The
 * record implements IAnalyticsEvent and has no logic beyond its static factory.
 */
using System.Linq;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage.Settings;

namespace Weldeza.Core.Analytics.Events;

public sealed record SettingsSnapshotEvent(
    ModifyOnStartTimeChange ModifyOnStartTimeChange,
    TimeEntryStartStopInputMode TimeEntryStartStopInputMode,
    bool UseReminder,
    int ReminderIntervalInMinutes,
    int ReminderRangeInHours,
    string ReminderDaysCategory,
    int ReminderDaysCount,
    bool UseIdleDetection,
    ProxyMethod ProxyMethod,
    bool StopEntryOnShutdown,
    bool KeepWindowOnTop,
    bool ShowEventsInCalendar,
    int LastOpenedTab,
    UiMode UiMode,
    string StopContinueGlobalHotKey,
    string ShowHideGlobalHotKey,
    CalendarZoomLevel CalendarZoomLevel,
    bool UseDefaultProject,
    bool UseMiniTimer,
    bool AutotrackingEnabled,
    int AutotrackingKeywordCount,
    int AutotrackingAtTimeCount,
    bool RecordTimelineActivity,
    bool SyncTimelineActivity)
    : IAnalyticsEvent
{
    /// <summary>
    /// Reads each source once and passes the values by position, so the argument order must match
    /// the record's parameter order exactly.
    /// </summary>
    public static SettingsSnapshotEvent From(
        ILocalSettings localSettings,
        Weldeza.Shared.Models.Preferences preferences,
        IAutotrackingService autotrackingService)
    {
        // The same text marks an unset hotkey and also reminder days that fit no named category.
        const string stringFormat = "None";

        var stopContinueHotkey = preferences.StopContinueKeyboardShortcut == HotKey.None
            ? stringFormat
            : preferences.StopContinueKeyboardShortcut.ToString();

        var showHideHotKey = preferences.ShowHideWeldezaKeyboardShortcut == HotKey.None
            ? stringFormat
            : preferences.ShowHideWeldezaKeyboardShortcut.ToString();

        var period = preferences.ReminderSettings.Period;
        // Rounds the reminder window up to whole hours; for example, 09:00 to 17:30 is 8.5 hours
        // and is reported as 9.
        var reminderRangeInHours = (int)System.Math.Ceiling((period.To - period.From).TotalHours);

        var days = preferences.ReminderSettings.Days;
        string reminderDaysCategory = stringFormat;
        // The checks run in this order, so a day set that satisfies more than one property gets
        // the first match.
        if (days.IsWeekendOnly) reminderDaysCategory = "Weekend";
        else if (days.IsWeekDaysOnly) reminderDaysCategory = "Weekday";
        else if (days.Everyday) reminderDaysCategory = "Everyday";

        // UseDefaultProject is true whenever DefaultProjectSettings differs from its Default
        // value, and both rule counts fall back to 0 when Rules is null.
        return new SettingsSnapshotEvent(
            preferences.ModifyOnStartTimeChange,
            preferences.TimeEntryStartStopInputMode,
            preferences.ReminderSettings.Enabled,
            preferences.ReminderSettings.Interval,
            reminderRangeInHours,
            reminderDaysCategory,
            days.DaysSelected,
            preferences.IdleDetectionSettings.Enabled,
            localSettings.Proxy.CurrentValue.Method,
            preferences.StopEntryOnShutdown,
            preferences.KeepWindowOnTop,
            preferences.ShowEventsInCalendar,
            localSettings.LastOpenedTab.CurrentValue,
            preferences.Theme,
            stopContinueHotkey,
            showHideHotKey,
            preferences.CalendarZoomLevel,
            preferences.DefaultProjectSettings != DefaultProjectSettings.Default,
            preferences.UseMiniTimer,
            preferences.AutotrackingEnabled,
            autotrackingService.Rules?.OfType<AppTitleKeywordRule>().Count() ?? 0,
            autotrackingService.Rules?.OfType<AtSpecificTimeRule>().Count() ?? 0,
            preferences.RecordTimeline,
            preferences.ActivityTimelineSettings.SyncEvents);
    }
}
