/*
 * Formats timestamps as text in a given or the local time zone using invariant culture. It also
 * builds observables that reformat whenever the time or the preferred time-of-day format changes.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Desktop.UI.Transformations
{
    public static class DateTimeToFormattedString
    {
        public static string ToFormattedString(
            this DateTimeOffset date,
            string format,
            TimeZoneInfo timeZoneInfo = null)
        {
            // Null means the machine's local zone at the time of the call.
            if (timeZoneInfo == null) timeZoneInfo = TimeZoneInfo.Local;

            // Invariant culture keeps the output independent of the user's locale, so only the
            // format string controls the layout.
            return TimeZoneInfo.ConvertTime(date, timeZoneInfo)
                .ToString(format, CultureInfo.InvariantCulture);
        }

        public static IObservable<string> FormattedBy(this IObservable<DateTimeOffset> timeOfDay,
            IObservable<Preferences> preferences)
            => timeOfDay.CombineLatest(
                preferences.Select(p => p.TimeOfDayFormat.Format).DistinctUntilChanged(),
                (time, format) => time.ToFormattedString(format)
            );

        public static IObservable<string> FormattedBy(this IObservable<DateTimeOffset?> timeOfDay,
            IObservable<Preferences> preferences, string nullValueOutput)
            => timeOfDay.CombineLatest(
                preferences.Select(p => p.TimeOfDayFormat.Format).DistinctUntilChanged(),
                (time, format) => time?.ToFormattedString(format) ?? nullValueOutput
            );
    }
}
