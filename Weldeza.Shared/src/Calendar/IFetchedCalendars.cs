/*
 * Exposes a single count of fetched calendars, held as a long.
 */
namespace Weldeza.Shared.Models.Calendar;

public interface IFetchedCalendars
{
    long FetchedCalendars { get; }
}
