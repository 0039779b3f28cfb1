/*
 * Returns the supported time zones as strings, directly rather than through a Task.
 */
using System.Collections.Immutable;

namespace Weldeza.Core.Interactors
{
    public interface ITimeZonesInteractorFactory
    {
        IInteractor<ImmutableList<string>> GetSupportedTimezones();
    }
}
