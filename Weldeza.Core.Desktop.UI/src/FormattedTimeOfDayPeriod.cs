using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Desktop.UI
{
    /// <summary>
    /// A time-of-day period as text in the user's time format, e.g. "09:00" to "17:00".
    /// </summary>
    public record FormattedTimeOfDayPeriod(string From, string To)
    {
        public static FormattedTimeOfDayPeriod FromTimeOfDayPeriod(TimeOfDayPeriod period, TimeFormat format)
            => new FormattedTimeOfDayPeriod(period.From.ToFormattedTimeOfDay(format), period.To.ToFormattedTimeOfDay(format));
    }
}
