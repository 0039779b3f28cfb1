/*
 * Exposes a single count of fetched events, held as a long.
 */
namespace Weldeza.Shared.Models.Calendar;

public interface IFetchedEvents
{
    long FetchedEvents { get; }
}
