/*
 * Extension helpers that derive stop times and durations from a time entry, tell whether it is
 * active, running or a Pomodoro entry, and build an update DTO with a new duration. They also
 * check which fields the entry's workspace requires but the entry leaves empty. Duration is stored
 * in seconds, and a null duration marks a running entry. In that case StopTime and the helpers
 * built on it return null or fall back to a supplied current time. Both public required-field
 * checks share isRequiredFieldEmpty and isTaskRequirementEnabled, so they apply the same rules.
 */
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Pomodoro;

namespace Weldeza.Shared.Models.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;
using Resources = Shared.Resources;

public static class TimeEntryExtensions
{
    /// <summary>
    /// Duration is whole seconds; null means the entry is still running.
    /// </summary>
    public static TimeSpan? TimeSpanDuration(this TimeEntry timeEntry)
        => timeEntry.Duration.HasValue
            ? TimeSpan.FromSeconds(timeEntry.Duration.Value)
            : (TimeSpan?)null;

    /// <summary>
    /// Casting date to DateTimeOffset applies the local offset unless its Kind is Utc. The window
    /// ends one day after date, and a running entry yields null.
    /// </summary>
    public static TimeSpan? TimeSpanDurationForDate(this TimeEntry timeEntry, DateTime date)
        => timeEntry.StopTime() is DateTimeOffset stopTime
            ? stopTime.Min(date.AddDays(1)) - ((DateTimeOffset)date).Max(timeEntry.Start)
            : (TimeSpan?)null;

    public static DateTimeOffset? StopTime(this TimeEntry timeEntry)
        => timeEntry.TimeSpanDuration() is TimeSpan duration
            ? timeEntry.Start + duration
            : (DateTimeOffset?)null;

    public static DateTimeOffset StopTimeOrNow(this TimeEntry timeEntry, Func<DateTimeOffset> getCurrentTime) 
        => timeEntry.StopTime() ?? getCurrentTime();

    public static TimeSpan GetOrCalculateDuration(this TimeEntry timeEntry, DateTimeOffset now)
        => timeEntry.Duration.HasValue
            ? TimeSpan.FromSeconds(timeEntry.Duration.Value)
            : now - timeEntry.Start;

    /// <summary>
    /// Start is inclusive and stop exclusive: an entry from 09:00 to 10:00 is active at 09:00 but
    /// not at 10:00. A running entry is active at any time from its start on.
    /// </summary>
    public static bool IsActiveAt(this TimeEntry te, DateTimeOffset time)
        => te.Start <= time && (te.StopTime() is not DateTimeOffset stop || stop > time);

    /// <summary>
    /// Also true for entries that start after the given time.
    /// </summary>
    public static bool IsActiveOrFuture(this TimeEntry te, DateTimeOffset time)
        => IsActiveAt(te, time) || te.Start > time;
    
    public static string ToStartStopString(this TimeEntry timeEntry, TimeFormat timeOfDayFormat)
    {
        var startTime = timeEntry.Start.ToLocalTime().TimeOfDay
            .ToFormattedTimeOfDay(timeOfDayFormat);

        // A running entry has no stop, so the end part is empty and the result reads like 09:00
        // followed by a dash.
        var endTime = timeEntry.StopTime()
            ?.ToLocalTime().TimeOfDay
            .ToFormattedTimeOfDay(timeOfDayFormat);

        return $"{startTime} - {endTime}";
    }

    /// <summary>
    /// A running entry is measured up to the current time; at 14 seconds no confirmation is needed,
    /// at 15 it is.
    /// </summary>
    public static bool ShouldShowDeleteTimeEntryMessage(this TimeEntry timeEntry, CurrentTimeProvider getCurrentTime)
    {
        var duration = timeEntry.TimeSpanDuration() ?? getCurrentTime() - timeEntry.Start;
        var timeRequiredToShowConfirmationDialog = TimeSpan.FromSeconds(15);

        return duration >= timeRequiredToShowConfirmationDialog;
    }

    /// <summary>
    /// The cast truncates fractional seconds, so 90.7 seconds becomes 90; a null entry gives null.
    /// </summary>
    public static UpdateTimeEntryDto? ToUpdateTimeEntryDtoWithDuration(this TimeEntry timeEntry, TimeSpan duration)
        => timeEntry == null
            ? null
            : new UpdateTimeEntryDto(
                timeEntry.Id, timeEntry.Description, timeEntry.Start, (long)duration.TotalSeconds,
                timeEntry.WorkspaceId, timeEntry.ProjectId, timeEntry.TaskId, timeEntry.IsBillable, timeEntry.TagsIds.ToArray(), timeEntry.SharedWithServerUserIds.ToArray());

    public static bool IsPomodoroTimeEntry(this TimeEntry timeEntry)
        => timeEntry is not null && timeEntry.PomodoroContext is not null;
    
    /// <summary>
    /// Null-safe because IsPomodoroTimeEntry is checked before PomodoroContext is read.
    /// </summary>
    public static bool IsPomodoroFocus(this TimeEntry timeEntry)
        => timeEntry.IsPomodoroTimeEntry() && timeEntry.PomodoroContext.PomodoroSessionType == PomodoroSessionType.Focus;
    
    public static bool IsPomodoroBreak(this TimeEntry timeEntry)
        => timeEntry.IsPomodoroTimeEntry() && timeEntry.PomodoroContext.PomodoroSessionType == PomodoroSessionType.Break;

    /// <summary>
    /// A field counts as missing only when it is empty and its workspace flag is true; with no
    /// workspace loaded, nothing is reported missing.
    /// </summary>
    public static bool IsAnyRequiredFieldMissing(this TimeEntry timeEntry)
    {
        bool descriptionRequired = isRequiredFieldEmpty(timeEntry.Description, timeEntry.Workspace?.IsDescriptionRequired);
        bool projectRequired = isRequiredFieldEmpty(timeEntry.ProjectId, timeEntry.Workspace?.IsProjectRequired);
        bool taskRequired = isRequiredFieldEmpty(timeEntry.TaskId, isTaskRequirementEnabled(timeEntry));
        bool tagRequired = isRequiredFieldEmpty(timeEntry.Tags, timeEntry.Workspace?.IsTagRequired);

        return descriptionRequired || projectRequired || taskRequired || tagRequired;
    }

    /// <summary>
    /// Null, an empty string or an enumerable with no items counts as empty; any other value, such
    /// as a set id, does not. A null requirement flag means not required.
    /// </summary>
    private static bool isRequiredFieldEmpty<T>(T item, bool? isRequired)
    {
        bool isEmpty = item switch
        {
            null => true,
            string str => string.IsNullOrEmpty(str),
            System.Collections.IEnumerable enumerable => !enumerable.Cast<object>().Any(),
            _ => false
        };

        return isEmpty && (isRequired ?? false);
    }
    
    private static bool projectHasTasks(TimeEntry timeEntry) => timeEntry.Project?.TasksIds?.Any() == true;
    /// <summary>
    /// Tasks are required only when the workspace demands them and either no project is set or the
    /// project lists task ids, so a project without tasks waives the rule.
    /// </summary>
    private static bool isTaskRequirementEnabled(TimeEntry timeEntry) => timeEntry.Workspace?.IsTaskRequired == true && (!timeEntry.ProjectId.HasValue || projectHasTasks(timeEntry));

    public static string? GetNamesOfMissingRequiredFields(this TimeEntry timeEntry)
    {
        bool descriptionRequired = isRequiredFieldEmpty(timeEntry.Description, timeEntry.Workspace?.IsDescriptionRequired);
        bool projectRequired = isRequiredFieldEmpty(timeEntry.ProjectId, timeEntry.Workspace?.IsProjectRequired);
        bool taskRequired = isRequiredFieldEmpty(timeEntry.TaskId, isTaskRequirementEnabled(timeEntry));
        bool tagRequired = isRequiredFieldEmpty(timeEntry.Tags, timeEntry.Workspace?.IsTagRequired);

        // Names keep a fixed order of description, project, task and tag. Blanks stand for fields
        // that aren't missing and are filtered out before joining.
        var fieldNames = new[]
        {
            descriptionRequired ? Resources.Description.ToLower() : "",
            projectRequired ? Resources.ProjectSingular : "",
            taskRequired ? Resources.TaskSingular : "",
            tagRequired ? Resources.TagSingular : ""
        };

        var missingFields = fieldNames
            .Where(field => !string.IsNullOrEmpty(field))
            .Join(", ", $" {Resources.And} ");

        // Returns null rather than an empty string when nothing is missing.
        return string.IsNullOrEmpty(missingFields) ? null : missingFields;
    }
}
