using System;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors
{
    /// <summary>
    /// The ids of every time zone this machine knows, sorted; built once and then served from the
    /// shared state.
    /// </summary>
    internal sealed class GetSupportedTimezonesInteractor : CachedStateInteractor<ImmutableList<string>>
    {
        public GetSupportedTimezonesInteractor(ILog log, ISharedInteractorState<ImmutableList<string>> state)
            : base(log, state)
        {
        }

        protected override ImmutableList<string> ExecuteCached()
            => TimeZoneInfo.GetSystemTimeZones()
                .Select(timeZone => timeZone.Id)
                .OrderBy(id => id, StringComparer.Ordinal)
                .ToImmutableList();
    }
}
