/*
 * Defines reminder preferences with an enabled default preset (interval 10) and a disabled Off
 * preset.
 */
using System;

namespace Weldeza.Shared.Models.Reminders;

public record ReminderSettings(bool Enabled, int Interval, TimeOfDayPeriod Period, WeekDaysCollection Days)
{
    public static ReminderSettings Default => new ReminderSettings(true, 10, TimeOfDayPeriod.Default, WeekDaysCollection.Default);

    public static ReminderSettings Off => new ReminderSettings(false, 1, TimeOfDayPeriod.Default, WeekDaysCollection.Default);

    /// <summary>
    /// True only when enabled, the local time falls inside Period and its weekday is selected in
    /// Days.
    /// </summary>
    public bool CanSchedule(DateTimeOffset localTime)
        => Enabled && Period.IsTimeWithinPeriod(localTime) && Days.IsSelected(localTime.DayOfWeek);
}
