/*
 * Turns a time entry into a calendar block view model for one selected day. The record holds
 * settings shared by every block: hour height, preferences, the time service, the commands and the
 * update callback. Create clips the entry to the day, picks its color, formats its start and stop
 * text and works out its duration. Now exposes the service's current time so the placement code
 * can measure running entries.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Transformations;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Shared.Models.Extensions;

namespace Weldeza.Core.Desktop.UI.CalendarUI;

public record TimeEntryBlockFactory(
    double OneHourHeight,
    Preferences Preferences,
    ITimeService TimeService,
    TimeEntryBlockViewModelCommands Commands,
    Func<UpdateTimeEntryDto, TimeEntryChangeElement, Task> UpdateTimeEntry
)
{
    private const string noProjectColor = "999999";

    public DateTimeOffset Now => TimeService.CurrentDateTime;

    public TimeEntryBlockViewModel Create(
        TimeEntry timeEntry,
        DateTime selectedDate,
        bool areFavoritesAvailable,
        bool isSplitTimeEntryAvailable,
        bool isOverlapping = false,
        int columnIndex = 0)
    {
        // Entries without a project all get the same fixed color.
        var color = timeEntry.Project != null ? timeEntry.Project.Color : noProjectColor;
        // The block's top is the later of the entry's start and the selected date, so an entry
        // begun on the previous day starts at the top of this day.
        var top = timeEntry.Start.Max(selectedDate);
        // The bottom is capped at the next day's start; it stays null while the entry is running,
        // because StopTime gives no value then.
        var bottom = timeEntry.StopTime()?.Min(selectedDate.AddDays(1));
        var currentDuration = getCurrentDuration(timeEntry, TimeService.CurrentDateTime);
        var entryStart = timeEntry.Start.ToLocalTime().ToFormattedString(Preferences.TimeOfDayFormat.Format);
        // A running entry shows no end text.
        var entryEnd = timeEntry.StopTime()?.ToLocalTime().ToFormattedString(Preferences.TimeOfDayFormat.Format) ?? string.Empty;
        return new TimeEntryBlockViewModel(
            selectedDate,
            timeEntry,
            color,
            top,
            bottom,
            TimeService,
            currentDuration,
            entryStart,
            entryEnd,
            Commands,
            UpdateTimeEntry,
            columnIndex,
            isOverlapping,
            areFavoritesAvailable,
            isSplitTimeEntryAvailable,
            OneHourHeight,
            Preferences);
    }

    /// <summary>
    /// A stored duration counts in seconds; a running entry has none, so its duration is the time
    /// since start, e.g. started 09:15 with now at 10:00 gives 45 minutes.
    /// </summary>
    private static TimeSpan getCurrentDuration(
        TimeEntry timeEntry,
        DateTimeOffset now)
        => timeEntry.Duration.HasValue
            ? TimeSpan.FromSeconds(timeEntry.Duration.Value)
            : now - timeEntry.Start;
}
