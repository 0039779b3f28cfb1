/*
 * Helpers for time entries: stopping a running entry, filtering sequences by search words, storing
 * a time-entry context as an entity, and building a lookup from workspace and user server id to
 * user account. The word filters run lazily in memory, using whatever predicate the caller passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.Interfaces;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.TimeEntryContext;
using PomodoroContext = Weldeza.Shared.Models.Pomodoro.PomodoroContext;
using Autotracking = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.AutotrackingContext;
using PomodoroContextEntity = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.PomodoroContext;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class EntitiesExtensions
    {
        public static TimeEntry StopTimeEntry(this TimeEntry entry, DateTimeOffset stopTime)
        {
            // The backup and the flag are set only when the duration is InSync or Syncing; if a
            // sync is already needed, the earlier backup stays untouched.
            if (entry.DurationSyncStatus is PropertySyncStatus.InSync or PropertySyncStatus.Syncing)
            {
                entry.DurationBackup = entry.Duration;
                entry.DurationSyncStatus = PropertySyncStatus.SyncNeeded;
            }
            // Whole seconds, truncated and clamped at 0: a start of 10:00:00 and a stop of
            // 10:25:30.9 give 1530, and a stop before the start gives 0.
            var durationInSeconds = (long)(stopTime - entry.Start).TotalSeconds;
            entry.Duration = Math.Max(0, durationInSeconds);
            entry.SyncStatus = SyncStatus.SyncNeeded;
            return entry;
        }
        
        public static IEnumerable<T> WhereForAllWords<T>(this IEnumerable<T> query, string[] words, Func<T, string, bool> predicate)
        {
            foreach (var word in words)
            {
                // Each pass adds another Where, so an item must match every word; with no words
                // the query comes back unchanged. The foreach variable is fresh on each pass, so
                // each filter keeps its own word.
                query = query.Where(item => predicate(item, word));
            }
            return query;
        }
        
        public static IEnumerable<T> WhereForAnyWord<T>(this IEnumerable<T> query, string[] words, Func<T, string, bool> predicate)
        {
            // An item matches if any word fits, so an empty words array matches nothing.
            return query.Where(item => words.Any(word => predicate(item, word)));
        }

        public static void ApplyTimeEntryContext(this TimeEntry timeEntry, ITimeEntryContext timeEntryContext)
        {
            switch (timeEntryContext)
            {
                case PomodoroContext pomodoroContext:
                    timeEntry.PomodoroContext = new PomodoroContextEntity { PomodoroSessionType = pomodoroContext.PomodoroSessionType };
                    break;

                case Shared.Models.Autotracking.AutotrackingContext autotracking:
                    timeEntry.AutotrackingContext = new Autotracking() { AutotrackingRuleId = autotracking.AutotrackingRuleId };
                    break;

                // Null is handled before default, because the default message calls GetType, which
                // would fail on null.
                case null:
                    throw new NotImplementedException($"Trying to apply the context to the time entry, but the context does not exists.");
 
                default:
                    throw new NotImplementedException($"Trying to apply an unknown context ({timeEntryContext.GetType().Name}) to the time entry.");
            }
        }

        /// <summary>
        /// Loads every account together with its workspaces, then yields one entry per account and
        /// workspace pair, keyed by workspace id and the account's server id.
        /// </summary>
        public static Dictionary<WorkspaceUserKey, UserAccount> GetWorkspaceUsersMap(
            this DbSet<UserAccount> accounts
        ) =>
            accounts
                .Include(i => i.Workspaces)
                .AsEnumerable()
                .SelectMany(ua => ua.Workspaces, (userAccount, workspace)
                    => new KeyValuePair<WorkspaceUserKey, UserAccount>(
                            new WorkspaceUserKey(workspace.Id, userAccount.ServerId),
                            userAccount))
                .ToDictionary();

    }
}
