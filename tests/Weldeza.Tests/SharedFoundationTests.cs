using System;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Reminders;
using Xunit;

namespace Weldeza.Tests
{
    public class SharedFoundationTests
    {
        private static DateTimeOffset at(int hour, int minute) => new(2026, 3, 16, hour, minute, 0, TimeSpan.Zero);

        [Fact]
        public void ReminderPeriodThatRunsPastMidnightCoversTheNightOnly()
        {
            // The period wraps midnight: 22:00 is included, and 06:00 is not.
            var period = TimeOfDayPeriod.Parse("22:00-06:00", true);
            var reminders = new ReminderSettings(true, 10, period, WeekDaysCollection.Parse("Monday"));

            // Every time falls on the same Monday, the only allowed weekday, so each result turns
            // on the time of day alone.
            Assert.True(reminders.CanSchedule(at(23, 30)));
            Assert.True(reminders.CanSchedule(at(5, 59)));
            Assert.False(reminders.CanSchedule(at(6, 0)));
            Assert.False(reminders.CanSchedule(at(12, 0)));
            Assert.Equal(period, TimeOfDayPeriod.Parse(period.ToString()));
            // "9:00 PM" parses to 21:00 and "0:30" to 30 minutes.
            Assert.Equal(new TimeOfDayPeriod(TimeSpan.FromHours(21), TimeSpan.FromMinutes(30)), new TimeOfDayPeriod("9:00 PM", "0:30"));
        }

        [Fact]
        public void HotKeysSurviveStorageAndNoneStaysNone()
        {
            var hotKey = new HotKey(KeyboardKey.K, KeyModifier.Control | KeyModifier.Shift);

            Assert.Equal("Control+Shift+K", hotKey.ToString());
            Assert.Equal(hotKey, HotKey.Parse(hotKey.ToString(), true));
            Assert.Equal(hotKey, HotKey.Parse("shift+control+k", true));
            Assert.Equal(HotKey.None, HotKey.Parse(HotKey.None.ToString(), true));
            // An empty string parses to None, not an error.
            Assert.Equal(HotKey.None, HotKey.Parse("", true));
        }

        [Fact]
        public void DurationsAreFormattedPerPreference()
        {
            var duration = new TimeSpan(1, 26, 5, 9);

            // 1 day + 26 h = 50 h. Classic shows total hours without splitting off days.
            Assert.Equal("50:05:09", duration.ToFormattedString(DurationFormat.Classic));
            Assert.Equal("01:05:09", TimeSpan.FromSeconds(3909).ToFormattedString(DurationFormat.Classic));
            // 3909 s is 1 h 5 min 9 s. Classic pads the hour to "01", Improved does not.
            Assert.Equal("1:05:09", TimeSpan.FromSeconds(3909).ToFormattedString(DurationFormat.Improved));
            Assert.Equal("21:05", TimeSpan.FromMinutes(21 * 60 + 5).ToFormattedTimeOfDay(TimeFormat.TwentyFourHoursFormat));
        }
    }
}
