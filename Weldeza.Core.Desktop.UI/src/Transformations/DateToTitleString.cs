/*
 * Produces a day heading for a timestamp relative to now, comparing local calendar dates.
 */
using System;
using System.Globalization;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.Transformations
{
    public sealed class DateToTitleString
    {
        public static string Convert(DateTimeOffset date, DateTimeOffset now, CultureInfo cultureInfo = null)
        {
            var localDate = date.ToLocalTime().Date;
            var localNow = now.ToLocalTime().Date;

            if (localDate == localNow)
                return Resources.Today;

            // Because times are dropped, an entry at 23:59 with now at 00:01 the next day gives
            // Yesterday. Older or future dates fall through to a short weekday, day and month form
            // in invariant culture unless another culture is given.
            if (localDate.AddDays(1) == localNow)
                return Resources.Yesterday;

            return date.ToLocalTime().ToString("ddd, dd MMM", cultureInfo ?? CultureInfo.InvariantCulture);
        }
    }
}
