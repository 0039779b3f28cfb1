/*
 * Applies a partial preferences edit to the single stored preferences row, creating that row from
 * defaults first if none exists. Each edited DTO field is an Option. PreferencesUpdater reads the
 * named DTO property by reflection and, when a value is present, writes it to the entity property
 * of the same name, keeping a backup and a per-property sync status in its companion Backup and
 * SyncStatus properties. After the listed fields and the autotracking rules flag are handled, the
 * row is marked as needing sync, saved, reloaded from the database and mapped to the shared model.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Mappings;

namespace Weldeza.Storage.EntityFramework.Queries
{
    internal sealed class UpdatePreferencesQuery : DbQuery<Weldeza.Shared.Models.Preferences>
    {
        private readonly EditPreferencesDto preferences;

        public UpdatePreferencesQuery(DbQueryContext context, EditPreferencesDto preferences)
            : base(context)
            => this.preferences = preferences;

        protected override Weldeza.Shared.Models.Preferences ExecuteQuery()
        {
            Entities.Preferences dbPreferences;
            using (var db = CreateDbContext())
            {
                // The row is created and saved before the edits, so the later SaveChanges updates
                // an existing row instead of inserting one.
                dbPreferences = getOrCreatePreferences(db);

                // A DTO field missing from this chain is never applied, even when it is set; each
                // entry must name a DTO property whose entity counterpart has matching Backup and
                // SyncStatus properties, or that entry is skipped.
                new PreferencesUpdater(dbPreferences, preferences)
                    .Update(p => p.TimeOfDayFormat)
                    .Update(p => p.DurationFormat)
                    .Update(p => p.DateFormat)
                    .Update(p => p.CollapseTimeEntries)
                    .Update(p => p.RecordTimeline)
                    .Update(p => p.KeepWindowOnTop)
                    .Update(p => p.RunAppOnStartup)
                    .Update(p => p.StopEntryOnShutdown)
                    .Update(p => p.Theme)
                    .Update(p => p.ModifyOnStartTimeChange)
                    .Update(p => p.ShowEventsInCalendar)
                    .Update(p => p.TimeEntryStartStopInputMode)
                    .Update(p => p.CalendarZoomLevel)
                    .Update(p => p.DefaultProjectId)
                    .Update(p => p.DefaultTaskId)
                    .Update(p => p.UseMiniTimer)
                    .Update(p => p.AutotrackingEnabled)
                    .Update(p => p.CalendarSnapInitialLocation)
                    .Update(p => p.CalendarSnapDuration)
                    .Update(p => p.StartShortcutMode)
                    .Update(p => p.ProjectShortcutEnabled)
                    .Update(p => p.TagsShortcutEnabled)
                    .Update(p => p.SharingShortcutEnabled)
                    .Update(p => p.TimeEntryDisplayMode)
                    .Update(p => p.TimeEntryGhostSuggestionsEnabled)
                    .Update(p => p.IsSummaryTotalViewVisible)
                    .Update(p => p.SummaryTotalMode)
                    .Update(p => p.ReminderEnabled)
                    .Update(p => p.ReminderIntervalInMinutes)
                    .Update(p => p.ReminderPeriod)
                    .Update(p => p.ReminderDays)
                    .Update(p => p.IdleDetectionEnabled)
                    .Update(p => p.IdleDetectionIntervalInMinutes)
                    .Update(p => p.StopContinueKeyboardShortcut)
                    .Update(p => p.StopStartKeyboardShortcut)
                    .Update(p => p.ShowHideWeldezaKeyboardShortcut)
                    .Update(p => p.ActivityTimelineSyncEvents)
                    .Update(p => p.ActivityTimelineGroupingMethod)
                    .Update(p => p.ActivityTimelineGroupingInterval)
                    .Update(p => p.PomodoroEnabled)
                    .Update(p => p.PomodoroFocusIntervalInMinutes)
                    .Update(p => p.PomodoroBreakIntervalInMinutes)
                    .Update(p => p.PomodoroCountdownTimer)
                    .Update(p => p.PomodoroTrackBreaksAsTimeEntries)
                    .Update(p => p.PomodoroAutoStartFocus)
                    .Update(p => p.PomodoroAutoStartBreak)
                    .Update(p => p.PomodoroShowNotifications)
                    .Update(p => p.PomodoroFocusSound)
                    .Update(p => p.PomodoroGlobalSoundEnabled)
                    .Update(p => p.IsGoalsViewExpanded)
                    .Update(p => p.IsGoalsViewVisible)
                    .Update(p => p.AutoTrackerDelayEnabled)
                    .Update(p => p.AutoTrackerDelay)
                    .Update(p => p.AutoTrackerStopOnNoRuleMatchEnabled)
                    .Update(p => p.ShownNativeWeldeza20AwarenessNudge);

                // Some(true) marks the rules as needing sync, Some(false) marks them as in sync,
                // and an empty option leaves the status unchanged.
                preferences.AutotrackingRulesUpdated.Match(
                    updated => dbPreferences.AutotrackingRulesSyncStatus = updated ? PropertySyncStatus.SyncNeeded : PropertySyncStatus.InSync,
                    () => { });

                // The whole row is flagged for sync even when every option was empty and nothing
                // changed.
                dbPreferences.SyncStatus = SyncStatus.SyncNeeded;

                db.SaveChanges();
                // Reloading replaces the tracked values with the stored ones, so the returned
                // model reflects the saved row.
                db.Entry(dbPreferences).Reload();

                return dbPreferences.ProjectTo<Weldeza.Shared.Models.Preferences>();
            }
        }

        private static Entities.Preferences getOrCreatePreferences(WeldezaDatabase db)
        {
            // SingleOrDefault expects at most one row and throws if there are several.
            var preferences = db.Preferences.SingleOrDefault();
            if (preferences != null)
                return preferences;

            preferences = Entities.Preferences.Default;
            db.Preferences.Add(preferences);
            db.SaveChanges();
            return preferences;
        }

        private class PreferencesUpdater
        {
            private readonly Entities.Preferences dbPreferences;
            private readonly EditPreferencesDto preferences;

            public PreferencesUpdater(Entities.Preferences dbPreferences, EditPreferencesDto preferences)
            {
                this.dbPreferences = dbPreferences;
                this.preferences = preferences;
            }

            /// <summary>
            /// Only the member name is used: for p =&gt; p.Theme, the DTO's Theme value is read by
            /// reflection and applied to the entity's Theme. A body that is not a plain member
            /// access, such as a method call, throws. Returns itself so that calls can be chained.
            /// </summary>
            public PreferencesUpdater Update<T>(Expression<Func<EditPreferencesDto, Option<T>>> propertyExpression)
            {
                var memberExpression = propertyExpression.Body as MemberExpression;
                if (memberExpression == null)
                    throw new InvalidOperationException("The expression hast to be a single property");

                var propertyName = memberExpression.Member.Name;
                var preference = (Option<T>)preferences.GetType().GetProperty(propertyName).GetValue(preferences);

                updatePreference(dbPreferences, propertyName, preference);

                return this;
            }

            private static void updatePreference<T>(Entities.Preferences dbPreferences, string propertyName, Option<T> preference)
            {
                preference.Match(
                    newValue =>
                    {
                        var dbPreferencesType = dbPreferences.GetType();

                        var propertyInfo = dbPreferencesType.GetProperty(propertyName);
                        var statusPropertyInfo = dbPreferencesType.GetProperty(propertyName + "SyncStatus");
                        var backupPropertyInfo = dbPreferences.GetType().GetProperty(propertyName + "Backup");

                        // A property missing on the entity, or lacking either companion property,
                        // is silently ignored rather than treated as an error.
                        if (propertyInfo == null || statusPropertyInfo == null || backupPropertyInfo == null)
                            return;

                        // The old value is read before the write so that the backup can hold the
                        // value from before this edit.
                        var oldValue = propertyInfo.GetValue(dbPreferences);
                        propertyInfo.SetValue(dbPreferences, newValue);

                        // A backup is taken only from a value with no pending change: with 1 in
                        // sync (or syncing), setting 2 backs up 1 and marks SyncNeeded, and then
                        // setting 3 keeps 1 as the backup. A null status matches neither case, so
                        // only the value changes.
                        if ((PropertySyncStatus?)statusPropertyInfo.GetValue(dbPreferences) is PropertySyncStatus.InSync or PropertySyncStatus.Syncing)
                        {
                            backupPropertyInfo.SetValue(dbPreferences, oldValue);
                            statusPropertyInfo.SetValue(dbPreferences, PropertySyncStatus.SyncNeeded);
                        }
                    },
                    () => { });
            }
        }
    }
}
