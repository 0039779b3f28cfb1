using System;

namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers
{
    /// <summary>
    /// An untracked interval between time entries.
    /// </summary>
    internal sealed record TimeGap(DateTimeOffset Start, DateTimeOffset Stop);
}
