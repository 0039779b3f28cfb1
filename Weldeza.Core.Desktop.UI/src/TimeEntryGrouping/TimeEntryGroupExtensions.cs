/*
 * Builds list-row view models from time entries: one per group of entries with the same
 * properties, one per single entry, and a header per calendar day. Group rows take identity fields
 * from the group key and aggregate the members: total duration, a start–stop tooltip of at most
 * five ranges, a combined sync status and a combined error message. Single rows pass the entry's
 * own values straight through. Both ShouldShowDeleteTimeEntryMessage overloads return true for
 * groups and defer to the entry's rule otherwise.
 */
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Extensions;
using Weldeza.Shared.Models.Settings;
using Weldeza.Core.Desktop.UI.Transformations;
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Core.Desktop.UI.ViewModels;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public static class TimeEntryGroupExtensions
    {
        /// <summary>
        /// Start, description, project, task, billability, workspace and tags come from the key
        /// entry alone. Durations are in seconds, since they go through TimeSpan.FromSeconds, and a
        /// missing duration counts as zero. Example: 600, null and 1200 give 1800 seconds, which is
        /// formatted for display and also passed as Duration, while FirstGroupEntryDuration stays
        /// the key's 600 if the key is the first.
        /// </summary>
        internal static TimeEntryByPropertiesGroupViewModel ToTimeEntryGroupViewModel(
            this IGrouping<TimeEntry, TimeEntry> group,
            TimeEntryByPropertiesGroupCommands commands,
            DurationFormat durationFormat,
            TimeFormat timeOfDayFormat,
            bool areFavoritesAvailable,
            bool isSplitTimeEntryAvailable,
            TimeEntryDisplayMode displayMode)
            => new TimeEntryByPropertiesGroupViewModel(
                group.Key,
                group
                    .Select(te => te.Id)
                    .ToArray(),
                group.Key.Start,
                group.Key.Description,
                group.Key.Project,
                group.Key.Task,
                group.Key.IsBillable,
                group.Key.Duration,
                group.Sum(te => te.Duration ?? 0d).Apply(TimeSpan.FromSeconds).ToFormattedString(durationFormat),
                group.Sum(te => te.Duration.GetValueOrDefault()),
                group.getGroupStartStopString(timeOfDayFormat),
                group.Key.WorkspaceId,
                group.Key.Tags,
                isSubItem: false,
                commands: commands,
                syncStatus: determineGroupSyncStatus(group),
                areFavoritesAvailable: areFavoritesAvailable,
                isSplitTimeEntryAvailable: isSplitTimeEntryAvailable,
                displayMode: displayMode,
                group.Key.Workspace?.HideStartEndTimes ?? false,
                lastSyncErrorMessage: group.getLastSyncErrorMessage());

        private static string getGroupStartStopString(
            this IGrouping<TimeEntry, TimeEntry> group,
            TimeFormat timeOfDayFormat)
        {
            // A single entry gets its plain range. Count() enumerates the group on each call.
            if (group.Count() == 1)
                return group.First().ToStartStopString(timeOfDayFormat);

            // Seven entries give the first five ranges plus a "..." line, six lines in all. Three
            // entries give three lines.
            const int numberOfEntriesToTake = 5;
            var startStopStrings = group
                .Take(numberOfEntriesToTake)
                .Select(te => te.ToStartStopString(timeOfDayFormat))
                .ToList();

            if (group.Count() > numberOfEntriesToTake)
                startStopStrings.Add("...");

            return startStopStrings.Join(Environment.NewLine);
        }
        
        /// <summary>
        /// In a group, if any member has a message, one generic group message replaces them all;
        /// otherwise the result is empty. A single entry keeps its own message, which can be null.
        /// </summary>
        private static string getLastSyncErrorMessage(this IGrouping<TimeEntry, TimeEntry> group)
            => group.Count() > 1
                ? group.Any(timeEntry => !string.IsNullOrEmpty(timeEntry.LastSyncErrorMessage))
                    ? Resources.GroupSyncErrorMessage
                    : string.Empty
                : group.First().LastSyncErrorMessage;

        private static SyncStatus? determineGroupSyncStatus(IGrouping<TimeEntry, TimeEntry> group)
        {
            // Pending and failed states both report SyncFailed, and they take priority over
            // Syncing. For example, members in Syncing and SyncNeeded give SyncFailed. With
            // neither present the result is null.
            if (group.Any(te => te.SyncStatus == Shared.SyncStatus.SyncNeeded || te.SyncStatus == Shared.SyncStatus.SyncFailed))
                return Shared.SyncStatus.SyncFailed;

            if (group.Any(te => te.SyncStatus == Shared.SyncStatus.Syncing))
                return Shared.SyncStatus.Syncing;

            return null;
        }

        /// <summary>
        /// Unlike the group mapping, the entry's own sync status and error message pass through
        /// unchanged. Duration and FirstGroupEntryDuration both come from this entry.
        /// </summary>
        internal static TimeEntryByPropertiesGroupViewModel ToSingleTimeEntryViewModel(
            this TimeEntry timeEntry,
            TimeEntryByPropertiesGroupCommands commands,
            DurationFormat durationFormat,
            TimeFormat timeOfDayFormat,
            bool isSubItem,
            bool areFavoritesAvailable,
            bool isSplitTimeEntryAvailable,
            TimeEntryDisplayMode displayMode)
            => new TimeEntryByPropertiesGroupViewModel(
                timeEntry,
                new[] { timeEntry.Id },
                timeEntry.Start,
                timeEntry.Description,
                timeEntry.Project,
                timeEntry.Task,
                timeEntry.IsBillable,
                timeEntry.Duration,
                (timeEntry.Duration ?? 0d).Apply(TimeSpan.FromSeconds).ToFormattedString(durationFormat),
                timeEntry.Duration.GetValueOrDefault(),
                timeEntry.ToStartStopString(timeOfDayFormat),
                timeEntry.WorkspaceId,
                timeEntry.Tags,
                isSubItem,
                commands: commands,
                syncStatus: timeEntry.SyncStatus,
                areFavoritesAvailable: areFavoritesAvailable,
                isSplitTimeEntryAvailable: isSplitTimeEntryAvailable,
                displayMode: displayMode,
                timeEntry.Workspace?.HideStartEndTimes ?? false,
                lastSyncErrorMessage: timeEntry.LastSyncErrorMessage);

        internal static TimeEntryByDateGroupViewModel ToDayGroupViewModel(
            this IGrouping<DateTime, TimeEntry> group,
            TimeEntryByDateGroupCommands commands,
            DateTimeOffset currentDateTime)
        {
            // The title is built relative to currentDateTime, and the group key is the calendar
            // date.
            var dayTitle = DateToTitleString.Convert(group.Key, currentDateTime);
            // This uses the same seconds convention as the rows: 3600 and 1800 give 5400 seconds,
            // a TimeSpan of 1 h 30 min.
            var totalDuration = group
                .Sum(te => te.Duration ?? 0d)
                .Apply(TimeSpan.FromSeconds);

            var totalDurationFormatted = totalDuration
                .ToHoursAndMinutesDuration();

            var viewModel = new TimeEntryByDateGroupViewModel(
                group.Key,
                dayTitle,
                totalDuration,
                totalDurationFormatted,
                commands);

            return viewModel;
        }

        /// <summary>
        /// A group always asks for confirmation. A single row uses its entry's rule, evaluated with
        /// the current time.
        /// </summary>
        public static bool ShouldShowDeleteTimeEntryMessage(
            this TimeEntryByPropertiesGroupViewModel timeEntryViewModel,
            CurrentTimeProvider getCurrentTime)
            => timeEntryViewModel.IsTimeEntryGroup
               || timeEntryViewModel.TimeEntry.ShouldShowDeleteTimeEntryMessage(getCurrentTime);

        /// <summary>
        /// Applies the same rule to the editable view model.
        /// </summary>
        public static bool ShouldShowDeleteTimeEntryMessage(
            this EditableTimeEntryViewModel timeEntryViewModel,
            CurrentTimeProvider getCurrentTime)
            => timeEntryViewModel.IsTimeEntryGroup
               || timeEntryViewModel.TimeEntry.ShouldShowDeleteTimeEntryMessage(getCurrentTime);
    }
}
