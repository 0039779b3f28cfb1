using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Weldeza.Networking.Network;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Sync;
using Task = Weldeza.Shared.Models.Task;

namespace Weldeza.Networking.Sync
{
    /// <summary>
    /// The local models in the API's JSON shape. References use server ids; an entity the server
    /// does not know yet is referred to by its negated local id, which the server resolves
    /// against the creations earlier in the same push.
    /// </summary>
    internal static class Wire
    {
        /// <summary>
        /// Turns preference names into keys, for example "TimeOfDayFormat" into
        /// "time_of_day_format".
        /// </summary>
        private static readonly SnakeCaseNamingStrategy snakeCase = new SnakeCaseNamingStrategy();

        /// <summary>
        /// Uses the server id when there is one, otherwise the negated local id. For a missing
        /// entity or one with no server id and local id 42, this gives -42.
        /// </summary>
        public static long Ref(IServerEntity entity, long localId) => entity?.ServerId ?? -localId;

        /// <summary>
        /// With no local id, the result is the entity's server id, or null when there is neither.
        /// </summary>
        public static long? Ref(IServerEntity entity, long? localId) => localId is long id ? Ref(entity, id) : entity?.ServerId;

        private static JToken v(object value) => Json.ToToken(value);

        /// <summary>
        /// The entity list wins when present. Otherwise every local id is negated, so 3 and 7
        /// become [-3, -7]. Both null gives [].
        /// </summary>
        private static JArray refs<T>(IEnumerable<T> entities, IEnumerable<long> localIds) where T : IServerEntity
            => new JArray((entities?.Select(e => Ref(e, e.Id)) ?? (localIds ?? Enumerable.Empty<long>()).Select(id => -id)).ToArray());

        /// <summary>
        /// Id is null for an entity the server does not have yet.
        /// </summary>
        private static JObject entity(IServerEntity e, DateTimeOffset? serverDeletedAt)
            => new JObject { ["id"] = e.ServerId, ["at"] = v(e.At), ["server_deleted_at"] = v(serverDeletedAt) };

        public static JObject Workspace(Workspace w)
        {
            var json = entity(w, w.ServerDeletedAt);
            json["name"] = w.Name;
            json["organization_id"] = w.Organization?.ServerId;
            json["logo_url"] = w.LogoUrl;
            json["projects_billable_by_default"] = w.ProjectsBillableByDefault;
            json["projects_enforce_billable"] = w.ProjectsEnforceBillable;
            json["hide_start_end_times"] = w.HideStartEndTimes;
            // The first flag is true when any of the four required flags is set.
            json["time_entry_constraints"] = v(new TimeEntryConstraints(w.IsProjectRequired || w.IsTaskRequired || w.IsTagRequired || w.IsDescriptionRequired,
                w.IsProjectRequired, w.IsTaskRequired, w.IsTagRequired, w.IsDescriptionRequired));
            json["permissions"] = v(w.Permissions);
            // The key is dropped rather than sent as null when there is no organization server id.
            if (w.Organization?.ServerId == null)
                json.Remove("organization_id");
            return json;
        }

        public static JObject Client(Client c)
        {
            var json = entity(c, c.ServerDeletedAt);
            json["name"] = c.Name;
            json["workspace_id"] = Ref(c.Workspace, c.WorkspaceId);
            json["archived"] = c.IsArchived;
            return json;
        }

        public static JObject Project(Project p)
        {
            var json = entity(p, p.ServerDeletedAt);
            json["name"] = p.Name;
            json["workspace_id"] = Ref(p.Workspace, p.WorkspaceId);
            json["client_id"] = Ref(p.Client, p.ClientId);
            json["is_private"] = p.IsPrivate;
            json["active"] = p.IsActive;
            json["pinned"] = p.IsPinned;
            json["color"] = p.Color;
            json["billable"] = p.IsBillable;
            json["permissions"] = v(p.Permissions);
            return json;
        }

        public static JObject Task(Task t)
        {
            var json = entity(t, t.ServerDeletedAt);
            json["name"] = t.Name;
            json["workspace_id"] = Ref(t.Workspace, t.WorkspaceId);
            json["project_id"] = Ref(t.Project, t.ProjectId);
            return json;
        }

        public static JObject Tag(Tag t)
        {
            var json = entity(t, t.ServerDeletedAt);
            json["name"] = t.Name;
            json["workspace_id"] = Ref(t.Workspace, t.WorkspaceId);
            return json;
        }

        public static JObject Favorite(Favorite f)
        {
            var json = entity(f, f.ServerDeletedAt);
            json["workspace_id"] = Ref(f.Workspace, f.WorkspaceId);
            json["project_id"] = Ref(f.Project, f.ProjectId);
            json["task_id"] = Ref(f.Task, f.TaskId);
            json["description"] = f.Description;
            json["is_billable"] = f.IsBillable;
            json["is_public"] = f.IsPublic;
            json["tag_ids"] = refs(f.Tags, f.TagsIds);
            json["permissions"] = v(f.Permissions);
            return json;
        }

        public static JObject TimeEntry(TimeEntry t)
        {
            var json = entity(t, t.ServerDeletedAt);
            json["workspace_id"] = Ref(t.Workspace, t.WorkspaceId);
            json["project_id"] = Ref(t.Project, t.ProjectId);
            json["task_id"] = Ref(t.Task, t.TaskId);
            json["billable"] = t.IsBillable;
            json["start"] = v(t.Start);
            json["duration"] = t.Duration;
            json["description"] = t.Description;
            json["tag_ids"] = refs(t.Tags, t.TagsIds);
            json["user_id"] = t.UserServerId;
            // A null set is sent as [].
            json["shared_with_user_ids"] = new JArray((t.SharedWithServerUserIds ?? new HashSet<long>()).ToArray());
            return json;
        }

        public static JObject Goal(Goal g)
        {
            var json = entity(g, null);
            // Goals never carry server_deleted_at.
            json.Remove("server_deleted_at");
            json["workspace_id"] = Ref(g.Workspace, g.WorkspaceId);
            json["user_id"] = g.UserServerId;
            json["name"] = g.Name;
            json["icon"] = v(g.Icon);
            json["tag_ids"] = refs(g.Tags, g.TagsIds);
            json["project_ids"] = refs(g.Projects, g.ProjectIds);
            json["task_ids"] = refs(g.Tasks, g.TaskIds);
            json["is_billable"] = g.IsBillable;
            // Truncated to whole seconds: 90 minutes and 0.7 seconds give 5400.
            json["target_seconds"] = (long)g.Target.TotalSeconds;
            json["comparison"] = v(g.Comparison);
            json["recurrence"] = v(g.Recurrence);
            json["status"] = v(g.Status);
            json["start_date"] = v(g.StartDate);
            json["end_date"] = v(g.EndDate);
            json["is_active"] = g.IsActive;
            json["streak"] = g.Streak;
            json["last_notified_at"] = v(g.LastNotifiedAt);
            json["last_completed_recurrence_end_date"] = v(g.LastCompletedRecurrenceEndDate);
            json["current_recurrence_start_date"] = v(g.CurrentRecurrenceStartDate);
            json["current_recurrence_end_date"] = v(g.CurrentRecurrenceEndDate);
            json["permissions"] = v(g.Permissions);
            return json;
        }

        /// <summary>
        /// Users are built without the shared entity helper, so they have no server_deleted_at.
        /// </summary>
        public static JObject User(User u)
        {
            var json = new JObject { ["id"] = u.ServerId, ["at"] = v(u.At) };
            json["api_token"] = u.ApiToken;
            json["email"] = v(u.Email);
            json["fullname"] = u.FullName;
            json["beginning_of_week"] = v(u.BeginningOfWeek);
            json["image_url"] = u.ImageUrl;
            json["timezone"] = u.Timezone;
            json["authorization_updated_at"] = v(u.AuthorizationUpdatedAt);
            return json;
        }

        /// <summary>
        /// The preferences whose status says they changed locally (all of them when
        /// <paramref name="changedOnly"/> is false). Values without a status of their own are
        /// set in the web app and never pushed.
        /// </summary>
        public static JObject Preferences(Preferences p, bool changedOnly)
        {
            var json = new JObject();
            // The order of the table sets the key order in the output.
            foreach (var (name, value, status) in preferences)
            {
                // When changedOnly is true, rows with no status getter are never included.
                if (!changedOnly || (status != null && status(p) != PropertySyncStatus.InSync))
                    json[snakeCase.GetPropertyName(name, false)] = v(value(p));
            }

            return json;
        }

        public static JObject AutotrackingRule(AutotrackingRulePushRequest r) => new JObject
        {
            ["id"] = r.Id, ["type"] = v(r.Type), ["enabled"] = r.Enabled, ["description"] = r.Description,
            ["workspace_id"] = r.Workspace?.ServerId, ["project_id"] = r.Project?.ServerId, ["task_id"] = r.Task?.ServerId,
            ["tag_ids"] = new JArray((r.Tags ?? Enumerable.Empty<Tag>()).Where(t => t.ServerId != null).Select(t => t.ServerId.Value).ToArray()),
            ["billable"] = r.Billable, ["skip_when_timer_is_running"] = r.SkipWhenTimerIsRunning,
            ["start_without_confirmation"] = r.StartWithoutConfirmation, ["parameters"] = v(r.Parameters)
        };

        /// <summary>
        /// Each row holds a name, a value getter and a status getter (or null). nameof ties the
        /// JSON key to the interface member, so renaming that member changes the key sent.
        /// AutoTrackerDelay is truncated to whole seconds: 1.5 minutes gives 90, and 2.9 seconds
        /// gives 2.
        /// </summary>
        private static readonly (string Name, Func<Preferences, object> Value, Func<Preferences, PropertySyncStatus> Status)[] preferences =
        {
            (nameof(INetworkingPreferences.TimeOfDayFormat), p => p.TimeOfDayFormat, null),
            (nameof(INetworkingPreferences.DateFormat), p => p.DateFormat, null),
            (nameof(INetworkingPreferences.DurationFormat), p => p.DurationFormat, null),
            (nameof(INetworkingPreferences.CollapseTimeEntries), p => p.CollapseTimeEntries, null),
            (nameof(INetworkingPreferences.RecordTimeline), p => p.RecordTimeline, p => p.RecordTimelineSyncStatus),
            (nameof(INetworkingPreferences.ModifyOnStartTimeChange), p => p.ModifyOnStartTimeChange, p => p.ModifyOnStartTimeChangeSyncStatus),
            (nameof(INetworkingPreferences.TimeEntryStartStopInputMode), p => p.TimeEntryStartStopInputMode, p => p.TimeEntryStartStopInputModeSyncStatus),
            (nameof(INetworkingPreferences.StopEntryOnShutdown), p => p.StopEntryOnShutdown, p => p.StopEntryOnShutdownSyncStatus),
            (nameof(INetworkingPreferences.KeepWindowOnTop), p => p.KeepWindowOnTop, p => p.KeepWindowOnTopSyncStatus),
            (nameof(INetworkingPreferences.RunAppOnStartup), p => p.RunAppOnStartup, p => p.RunAppOnStartupSyncStatus),
            (nameof(INetworkingPreferences.ShowEventsInCalendar), p => p.ShowEventsInCalendar, p => p.ShowEventsInCalendarSyncStatus),
            (nameof(INetworkingPreferences.Theme), p => p.Theme, p => p.ThemeSyncStatus),
            (nameof(INetworkingPreferences.CalendarZoomLevel), p => p.CalendarZoomLevel, p => p.CalendarZoomLevelSyncStatus),
            (nameof(INetworkingPreferences.UseMiniTimer), p => p.UseMiniTimer, p => p.UseMiniTimerSyncStatus),
            (nameof(INetworkingPreferences.AutotrackingEnabled), p => p.AutotrackingEnabled, p => p.AutotrackingEnabledSyncStatus),
            (nameof(INetworkingPreferences.CalendarSnapInitialLocation), p => p.CalendarSnapInitialLocation, p => p.CalendarSnapInitialLocationSyncStatus),
            (nameof(INetworkingPreferences.CalendarSnapDuration), p => p.CalendarSnapDuration, p => p.CalendarSnapDurationSyncStatus),
            (nameof(INetworkingPreferences.StartShortcutMode), p => p.StartShortcutMode, p => p.StartShortcutModeSyncStatus),
            (nameof(INetworkingPreferences.ProjectShortcutEnabled), p => p.ProjectShortcutEnabled, p => p.ProjectShortcutEnabledSyncStatus),
            (nameof(INetworkingPreferences.TagsShortcutEnabled), p => p.TagsShortcutEnabled, p => p.TagsShortcutEnabledSyncStatus),
            (nameof(INetworkingPreferences.SharingShortcutEnabled), p => p.SharingShortcutEnabled, p => p.SharingShortcutEnabledSyncStatus),
            (nameof(INetworkingPreferences.TimeEntryDisplayMode), p => p.TimeEntryDisplayMode, p => p.TimeEntryDisplayModeSyncStatus),
            (nameof(INetworkingPreferences.TimeEntryGhostSuggestionsEnabled), p => p.TimeEntryGhostSuggestionsEnabled, p => p.TimeEntryGhostSuggestionsEnabledSyncStatus),
            (nameof(INetworkingPreferences.IsSummaryTotalViewVisible), p => p.IsSummaryTotalViewVisible, p => p.IsSummaryTotalViewVisibleSyncStatus),
            (nameof(INetworkingPreferences.SummaryTotalMode), p => p.SummaryTotalMode, p => p.SummaryTotalModeSyncStatus),
            (nameof(INetworkingPreferences.ReminderEnabled), p => p.ReminderSettings.Enabled, p => p.ReminderEnabledSyncStatus),
            (nameof(INetworkingPreferences.ReminderIntervalInMinutes), p => p.ReminderSettings.Interval, p => p.ReminderIntervalInMinutesSyncStatus),
            (nameof(INetworkingPreferences.ReminderPeriod), p => p.ReminderSettings.Period, p => p.ReminderPeriodSyncStatus),
            (nameof(INetworkingPreferences.ReminderDays), p => p.ReminderSettings.Days, p => p.ReminderDaysSyncStatus),
            (nameof(INetworkingPreferences.IdleDetectionEnabled), p => p.IdleDetectionSettings.Enabled, p => p.IdleDetectionEnabledSyncStatus),
            (nameof(INetworkingPreferences.IdleDetectionIntervalInMinutes), p => p.IdleDetectionSettings.Interval, p => p.IdleDetectionIntervalInMinutesSyncStatus),
            (nameof(INetworkingPreferences.StopContinueKeyboardShortcut), p => p.StopContinueKeyboardShortcut, p => p.StopContinueKeyboardShortcutSyncStatus),
            (nameof(INetworkingPreferences.StopStartKeyboardShortcut), p => p.StopStartKeyboardShortcut, p => p.StopStartKeyboardShortcutSyncStatus),
            (nameof(INetworkingPreferences.ShowHideWeldezaKeyboardShortcut), p => p.ShowHideWeldezaKeyboardShortcut, p => p.ShowHideWeldezaKeyboardShortcutSyncStatus),
            (nameof(INetworkingPreferences.ActivityTimelineSyncEvents), p => p.ActivityTimelineSettings.SyncEvents, p => p.ActivityTimelineSyncEventsSyncStatus),
            (nameof(INetworkingPreferences.ActivityTimelineGroupingMethod), p => p.ActivityTimelineSettings.GroupingMethod, p => p.ActivityTimelineGroupingMethodSyncStatus),
            (nameof(INetworkingPreferences.ActivityTimelineGroupingInterval), p => p.ActivityTimelineSettings.GroupingInterval, p => p.ActivityTimelineGroupingIntervalSyncStatus),
            (nameof(INetworkingPreferences.PomodoroEnabled), p => p.PomodoroSettings.IsEnabled, p => p.PomodoroEnabledSyncStatus),
            (nameof(INetworkingPreferences.PomodoroFocusIntervalInMinutes), p => p.PomodoroSettings.FocusIntervalInMinutes, p => p.PomodoroFocusIntervalInMinutesSyncStatus),
            (nameof(INetworkingPreferences.PomodoroBreakIntervalInMinutes), p => p.PomodoroSettings.BreakIntervalInMinutes, p => p.PomodoroBreakIntervalInMinutesSyncStatus),
            (nameof(INetworkingPreferences.PomodoroCountdownTimer), p => p.PomodoroSettings.CountdownTimer, p => p.PomodoroCountdownTimerSyncStatus),
            (nameof(INetworkingPreferences.PomodoroTrackBreaksAsTimeEntries), p => p.PomodoroSettings.TrackBreaksAsTimeEntries, p => p.PomodoroTrackBreaksAsTimeEntriesSyncStatus),
            (nameof(INetworkingPreferences.PomodoroAutoStartFocus), p => p.PomodoroSettings.AutoStartFocus, p => p.PomodoroAutoStartFocusSyncStatus),
            (nameof(INetworkingPreferences.PomodoroAutoStartBreak), p => p.PomodoroSettings.AutoStartBreak, p => p.PomodoroAutoStartBreakSyncStatus),
            (nameof(INetworkingPreferences.PomodoroShowNotifications), p => p.PomodoroSettings.ShowNotifications, p => p.PomodoroShowNotificationsSyncStatus),
            (nameof(INetworkingPreferences.PomodoroFocusSound), p => p.PomodoroSettings.FocusSoundName, p => p.PomodoroFocusSoundSyncStatus),
            (nameof(INetworkingPreferences.PomodoroGlobalSoundEnabled), p => p.PomodoroSettings.SoundsEnabled, p => p.PomodoroGlobalSoundEnabledSyncStatus),
            (nameof(INetworkingPreferences.IsGoalsViewExpanded), p => p.IsGoalsViewExpanded, p => p.IsGoalsViewExpandedSyncStatus),
            (nameof(INetworkingPreferences.IsGoalsViewVisible), p => p.IsGoalsViewVisible, p => p.IsGoalsViewVisibleSyncStatus),
            (nameof(INetworkingPreferences.AutoTrackerDelayEnabled), p => p.AutoTrackerDelayEnabled, p => p.AutoTrackerDelayEnabledSyncStatus),
            (nameof(INetworkingPreferences.AutoTrackerDelayInSeconds), p => (int)p.AutoTrackerDelay.TotalSeconds, p => p.AutoTrackerDelaySyncStatus),
            (nameof(INetworkingPreferences.AutoTrackerStopOnNoRuleMatchEnabled), p => p.AutoTrackerStopOnNoRuleMatchEnabled, p => p.AutoTrackerStopOnNoRuleMatchEnabledSyncStatus),
            (nameof(INetworkingPreferences.ShownNativeWeldeza20AwarenessNudge), p => p.ShownNativeWeldeza20AwarenessNudge, p => p.ShownNativeWeldeza20AwarenessNudgeSyncStatus),
        };
    }
}
