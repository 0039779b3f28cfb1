using System;

namespace Weldeza.Shared
{
    /// <summary>
    /// A span of time; a null end leaves that side open.
    /// </summary>
    public record DateRange(DateTimeOffset? Beginning, DateTimeOffset? End);
}
