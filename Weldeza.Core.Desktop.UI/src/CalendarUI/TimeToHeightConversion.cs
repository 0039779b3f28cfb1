/*
 * Converts linearly between a time span and a calendar pixel height, given the height of one hour.
 */
using System;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public static class TimeToHeightConversion
    {
        public static int GetHeight(this TimeSpan duration, double oneHourHeight)
        {
            var durationInMinutes = duration.TotalMinutes;
            // Example: 90 minutes at 40 per hour gives 90 * 40 / 60 = 60. Math.Round sends halves
            // to the even neighbour.
            var height = (int)Math.Round(durationInMinutes * oneHourHeight / 60);
            return height;
        }

        public static TimeSpan GetDuration(double height, double oneHourHeight)
        {
            // Not rounded, so GetDuration(60, 40) is exactly 1.5 hours.
            var durationInHours = height / oneHourHeight;

            return TimeSpan.FromHours(durationInHours);
        }
    }
}
